using UnityEngine;
using System.Collections.Generic;

// Clase que controla el comportamiento del activity de la puntuación
public class GUIScoreFormScript : FormScript
{
    public UILabel scoreText;
    public List<UISprite> starList;
    
    /// <summary>
    /// Only fills stars; starsNumber above the list size throws, and stars already lit are never
    /// reset to gray.
    /// </summary>
    public void SetStars(byte starsNumber)
    {
        for(byte i = 0; i< starsNumber;++i)
        {
            starList[i].spriteName = "star";
            starList[i].MarkAsChanged();
        }
    }
}
