/*
 * Builds typed text in a TextMeshPro label: each released letter key A–Z adds its lowercase
 * letter, Backspace deletes the last character, and Return or keypad Enter passes the text to
 * onSubmit subscribers and clears the label.
 */
using UnityEngine;
using TMPro;

public class KeyCapture : MonoBehaviour
{
	private TMP_Text msg;
	public delegate void onSubmitHandler( string value );
	public event onSubmitHandler onSubmit;

	private void Awake()
	{
		msg = GetComponent<TMP_Text>();
	}

	private void Update()
	{
		// Checks for key releases, not presses; letters released in the same frame are added in
		// alphabetical order, not in typing order.
		if (Input.GetKeyUp(KeyCode.A))
			msg.text += "a";
		if (Input.GetKeyUp(KeyCode.B))
			msg.text += "b";
		if (Input.GetKeyUp(KeyCode.C))
			msg.text += "c";
		if (Input.GetKeyUp(KeyCode.D))
			msg.text += "d";
		if (Input.GetKeyUp(KeyCode.E))
			msg.text += "e";
		if (Input.GetKeyUp(KeyCode.F))
			msg.text += "f";
		if (Input.GetKeyUp(KeyCode.G))
			msg.text += "g";
		if (Input.GetKeyUp(KeyCode.H))
			msg.text += "h";
		if (Input.GetKeyUp(KeyCode.I))
			msg.text += "i";
		if (Input.GetKeyUp(KeyCode.J))
			msg.text += "j";
		if (Input.GetKeyUp(KeyCode.K))
			msg.text += "k";
		if (Input.GetKeyUp(KeyCode.L))
			msg.text += "l";
		if (Input.GetKeyUp(KeyCode.M))
			msg.text += "m";
		if (Input.GetKeyUp(KeyCode.N))
			msg.text += "n";
		if (Input.GetKeyUp(KeyCode.O))
			msg.text += "o";
		if (Input.GetKeyUp(KeyCode.P))
			msg.text += "p";
		if (Input.GetKeyUp(KeyCode.Q))
			msg.text += "q";
		if (Input.GetKeyUp(KeyCode.R))
			msg.text += "r";
		if (Input.GetKeyUp(KeyCode.S))
			msg.text += "s";
		if (Input.GetKeyUp(KeyCode.T))
			msg.text += "t";
		if (Input.GetKeyUp(KeyCode.U))
			msg.text += "u";
		if (Input.GetKeyUp(KeyCode.V))
			msg.text += "v";
		if (Input.GetKeyUp(KeyCode.W))
			msg.text += "w";
		if (Input.GetKeyUp(KeyCode.X))
			msg.text += "x";
		if (Input.GetKeyUp(KeyCode.Y))
			msg.text += "y";
		if (Input.GetKeyUp(KeyCode.Z))
			msg.text += "z";
		// The length guard keeps Substring from being called with a length of -1 when the label is
		// empty.
		if (Input.GetKeyUp(KeyCode.Backspace) && msg.text.Length > 0)
			msg.text = msg.text.Substring(0, msg.text.Length - 1);
		// Runs after the letter checks, so a letter released in the same frame is part of the
		// submitted text; an empty label is still submitted.
		if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
		{
			if (onSubmit != null)
				onSubmit(msg.text);
			msg.text = "";
		}
	}
}
