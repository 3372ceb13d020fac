/*
 * Animates a LineRenderer so its authored shape appears drawn point by point over drawTime. Start
 * saves the authored positions and loop flag, then collapses every point onto the first and starts
 * Draw. Later enables restart the same animation from the collapsed state. Draw extends one
 * segment at a time and restores the loop flag at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LineDraw : MonoBehaviour
{
    private LineRenderer lr;
    private Vector3[] positions;
    [SerializeField]
    private float drawTime = 0.1f;
    private Coroutine crDraw;
    private bool loop;


    // Start is called before the first frame update
    void Start()
    {
        lr = GetComponent<LineRenderer>();


        positions = new Vector3[lr.positionCount];
        lr.GetPositions(positions);
        loop = lr.loop;
        // Looping stays off while drawing; otherwise a closing segment would join the moving tip
        // back to the first point before the shape is complete.
        lr.loop = false;
        for (int i = 0; i < lr.positionCount; i++)
        {
            lr.SetPosition(i, positions[0]);
        }

        if (crDraw != null)
        {
            StopCoroutine(crDraw);
            lr.loop = false;
            for (int i = 0; i < lr.positionCount; i++)
            {
                lr.SetPosition(i, positions[0]);
            }
            crDraw = null;
        }
        crDraw = StartCoroutine(Draw());
    }
    private void OnEnable()
    {
        // lr is still null on the first enable, which comes before Start, so that first run is
        // left to Start. A later enable resets the points and starts over.
        if (lr)
        {
            if (crDraw != null)
            {
                StopCoroutine(crDraw);
                lr.loop = false;
                for (int i = 0; i < lr.positionCount; i++)
                {
                    lr.SetPosition(i, positions[0]);
                }
                crDraw = null;
            }
            crDraw = StartCoroutine(Draw());
        }
    }

    System.Collections.IEnumerator Draw()
    {
        // There are positionCount - 1 segments, but the time is divided by positionCount. For
        // example, drawTime 0.1 with 5 points gives 0.02 s per segment and 0.08 s in total.
        float segmentTime = drawTime / lr.positionCount;
        for (int i = 1; i < lr.positionCount; i++)
        {
            for (float t = 0; t < segmentTime; t += Time.deltaTime)
            {
                yield return null;
                // Every point from i onward moves with the tip, so the undrawn points stay stacked
                // on it and draw no stray segments.
                for (int j = i; j < lr.positionCount; j++)
                {
                    lr.SetPosition(j, Vector3.Lerp(positions[i - 1], positions[i], t / segmentTime));
                }
            }
            // The loop can stop short of t equal to segmentTime, so the points are snapped to the
            // exact endpoint before the next segment.
            for (int j = i; j < lr.positionCount; j++)
            {
                lr.SetPosition(j, positions[i]);
            }
        }
        lr.loop = loop;
    }

}
