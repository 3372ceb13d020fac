/*
 * Once the tiles report ready, eases the object's yaw toward -7 or 7 degrees depending on whose
 * turn came last, and from then on sways its pitch and roll slowly with sines.
 */
using UnityEngine;

public class Floater : MonoBehaviour
{
	Vector3 rotation;
	float baseY;

	[SerializeField] bool ready;

	private void OnEnable()
	{
		TileSet.OnReady += Tiles_OnReady;
		Board.OnTurn += Board_OnTurn;
	}

	private void OnDisable()
	{
		TileSet.OnReady -= Tiles_OnReady;
		Board.OnTurn -= Board_OnTurn;
	}

    bool leftTurn = true;
    private void Board_OnTurn(bool left, Vector2Int v2i)
    {
        leftTurn = left;
    }

    private void Tiles_OnReady(int x, int y)
	{
		StartCoroutine(turn(leftTurn));
	}

	private System.Collections.IEnumerator turn(bool left)
	{
		ready = true;
		float start = rotation.y;
		float end = left ? -7 : 7;
		for (int i = 0; i < 180; i++)
		{
			// The exponent 0.25 puts most of the motion at the start: after the first step the yaw
			// is (1/180)^0.25 ≈ 27% of the way there, and it reaches the end at step 180.
			rotation.y = Mathf.Lerp(start, end, Mathf.Pow((i + 1) / 180f, 0.25f));
			yield return new WaitForFixedUpdate();
		}
	}

	// Update is called once per frame
	void Update()
    {
        if (!ready)
            return;

		rotation.x = 5 * Mathf.Sin(UnityEngine.Time.timeSinceLevelLoad * 0.124f);
		rotation.z = 1 * Mathf.Sin(UnityEngine.Time.timeSinceLevelLoad * 0.0527f);
		transform.localRotation = Quaternion.Euler(rotation);
	}
}
