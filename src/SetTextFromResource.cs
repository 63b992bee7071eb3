/*
 * Fills the TextBox on the same object with the text of the assigned TextAsset, on Awake and again
 * whenever Contents is set; a missing asset shows a fixed error message instead.
 */
using UnityEngine;
using Renratix.Ui;

[RequireComponent(typeof(TextBox))]
public class SetTextFromResource : MonoBehaviour
{
    [SerializeField]
    private TextAsset textAsset;

    public TextAsset Contents
    {
        get
        {
            return textAsset;
        }
        set
        {
            textAsset = value;
            LoadTextFile();
        }
    }

    private void Awake()
    {
        LoadTextFile();
    }

    private void LoadTextFile()
    {
        TextBox textBox = this.GetComponent<TextBox>();
        if (textBox != null)
        {
            if (textAsset == null)
            {
                textBox.Text = "Invalid text asset reference";
            }
            else
            {
                textBox.Text = textAsset.text;
            }
        }
    }
}
