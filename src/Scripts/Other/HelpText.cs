/*
 * Shows a message in a TextMeshPro text, hides the text when the message is empty, and each frame
 * colours it with player 1's or player 2's sprite colour.
 */
using UnityEngine;
using TMPro;

public class HelpText : MonoBehaviour
{
	private TMP_Text msg;

	[SerializeField] bool left = true;

	public string text { get { return msg.text; } }

	private void Awake()
	{
		msg = GetComponent<TMP_Text>();
	}

	private void Update()
	{
		if (msg.gameObject.activeInHierarchy)
			msg.color = left ? PlayerColor.Player1Sprite : PlayerColor.Player2Sprite;
	}

	public void SetText( string message, bool messageLeft = true )
	{
		left = messageLeft;
		msg.text = message;
		msg.gameObject.SetActive(message.Length > 0);
	}
}
