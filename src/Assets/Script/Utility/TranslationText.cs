/*
 * Sets the sibling Text's content to the translation of key once, in Awake; a null key leaves the
 * text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class TranslationText : MonoBehaviour 
{
	public string key;

	private Text targetText;
	
	void Awake()
	{
        targetText = gameObject.GetComponent<Text>();
		UpdateText();
	}

	void Start()
	{
	}

	void UpdateText()
	{
		if (key == null)
			return;

        targetText.text = Translation.Get(key);
	}
}
