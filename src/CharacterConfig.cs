/*
 * Holds a layered character rig's sprite renderers, assigned in the Unity inspector. It hands each
 * renderer to the CharacterLoader layer of the same name, so the loader's parts appear through
 * this rig.
 */
using UnityEngine;

public class CharacterConfig : MonoBehaviour
{
    public SpriteRenderer bodyBase;
    public SpriteRenderer bodyHighlights;
    public SpriteRenderer bodyGradient;
    public SpriteRenderer bodyShadows;

    public SpriteRenderer headBase;
    public SpriteRenderer headGradient;
    public SpriteRenderer headHighlight;
    public SpriteRenderer headShadow;
    public SpriteRenderer headBlush;
    public SpriteRenderer headFacialHair;

    public SpriteRenderer shirtFront;
    public SpriteRenderer shirtBack;

    public SpriteRenderer eyes;
    public SpriteRenderer mouth;
    public SpriteRenderer nose;

    public SpriteRenderer hairFront;
    public SpriteRenderer hairFrontShadow;
    public SpriteRenderer hairFrontHighlight;

    public SpriteRenderer hairBack;
    public SpriteRenderer hairBackShadow;
    public SpriteRenderer hairBackHighlight;

    /// <summary>
    /// Pairs every loader layer with the renderer field of the same name. A new layer needs a field
    /// here and a matching call below, and a field left unset in the inspector is passed as null.
    /// </summary>
    public void SetCharacterData(CharacterLoader character)
    {
        character.bodyBase.SetRenderer(bodyBase);
        character.bodyHighlights.SetRenderer(bodyHighlights);
        character.bodyGradient.SetRenderer(bodyGradient);
        character.bodyShadows.SetRenderer(bodyShadows);

        character.headBase.SetRenderer(headBase);
        character.headGradient.SetRenderer(headGradient);
        character.headHighlight.SetRenderer(headHighlight);
        character.headShadow.SetRenderer(headShadow);
        character.headBlush.SetRenderer(headBlush);

        character.shirtFront.SetRenderer(shirtFront);
        character.shirtBack.SetRenderer(shirtBack);

        character.eyes.SetRenderer(eyes);
        character.mouth.SetRenderer(mouth);
        character.nose.SetRenderer(nose);

        character.hairFront.SetRenderer(hairFront);
        character.hairFrontShadow.SetRenderer(hairFrontShadow);
        character.hairFrontHighlight.SetRenderer(hairFrontHighlight);

        character.hairBack.SetRenderer(hairBack);
        character.hairBackShadow.SetRenderer(hairBackShadow);
        character.hairBackHighlight.SetRenderer(hairBackHighlight);

        // Facial hair is bound last, apart from the other head layers.
        character.headFacialHair.SetRenderer(headFacialHair);
    }
}
