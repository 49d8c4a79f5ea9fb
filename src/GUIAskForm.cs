/*
 * Turns a dialog form into either a yes/no question or a single-OK message, and copies its title
 * and body strings into two labels. Callers pick one mode with MakeAskForm or MakeOKForm.
 */
using UnityEngine;

public class GUIAskForm : FormScript
{
    public Transform OKButton;
    public Transform yesButton;
    public Transform noButton;

    public UILabel textLabel;
    public UILabel headerLabel;

    string title;
    string text;
    bool   isAskForm;
	
    /// <summary>
    /// Hides only the OK button; yes and no keep the active state the scene gave them.
    /// </summary>
    public void MakeAskForm()
    {
        OKButton.gameObject.SetActiveRecursively(false);        
    }

    /// <summary>
    /// Hides yes and no, so OK is the only button left.
    /// </summary>
    public void MakeOKForm()
    {
        yesButton.gameObject.SetActiveRecursively(false);
        noButton.gameObject.SetActiveRecursively(false);
    }

    public string Title
    {
        get { return title; }
        set { 
            title = value;

            headerLabel.text = value;
        }
    }

    public string Text
    {
        get { return text; }
        set {
            text = value;

            textLabel.text = value;
        }
    }

    /// <summary>
    /// Setting this flag changes no buttons by itself.
    /// </summary>
    public bool IsAskForm
    {
        get { return isAskForm; }
        set { isAskForm = value; }
    }
}
