/*
 * Asks the player to type a given word from a random page of the manual, and turns the Demo
 * setting off on a correct answer. Each page string is split into words in Awake. Start picks the
 * page and word and shows the prompt. Every submission from KeyCapture is checked by a coroutine,
 * and a wrong answer re-runs Start to choose a new question.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class ManualPrompt : MonoBehaviour
{
    private int page;
    private int word;
    [SerializeField] private string[] pages;
    private List<string>[] words;
    [SerializeField] private HelpText helpText;
    [SerializeField] private KeyCapture keyCapture;

    private void OnEnable()
    {
        keyCapture.onSubmit += onSubmit;
    }

    private void OnDisable()
    {
        keyCapture.onSubmit -= onSubmit;
    }

    private void Awake()
    {
        words = new List<string>[pages.Length];
        for (var page = 0; page < pages.Length; page++)
            words[page] = new List<string>(Regex.Split(pages[page], "\\W+"));
    }

    private void Start()
    {
        page = Random.Range(0, pages.Length);
        // The word index is at least 3 and below both 20 and Count - 1, so the last entry is never
        // chosen; for example, a page of 10 entries gives indices 3 to 8, shown to the player as
        // words 4 to 9.
        word = Random.Range(3, Mathf.Min(words[page].Count - 1, 20));
        helpText.SetText("Turn to page " + (page + 1) + " of the manual and enter the " + (word + 1) + "th word");
        print(words[page][word].ToLower());
    }

    private void onSubmit(string value)
    {
        StartCoroutine(checkAnswer(value));
    }

    private IEnumerator checkAnswer(string value)
    {
        // Case is ignored on both sides; the input is hidden during each one-second message so
        // nothing can be submitted meanwhile.
        if (value.ToLower() == words[page][word].ToLower())
        {
            helpText.SetText("THANK YOU", false);
            keyCapture.gameObject.SetActive(false);
            yield return new WaitForSeconds(1);
            GameSettings.Set(GameSettings.Setting.Demo, false);
        }
        else
        {
            helpText.SetText("INCORRECT. PLEASE TRY AGAIN.", false);
            keyCapture.gameObject.SetActive(false);
            yield return new WaitForSeconds(1);
            Start();
            keyCapture.gameObject.SetActive(true);
        }
    }
}
