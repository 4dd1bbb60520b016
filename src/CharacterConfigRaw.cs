/*
 * Binds a CharacterLoader's layers to RawImage components for UI display. It covers the same
 * layers as the sprite rig plus a head rim light, face decoration and back and front earrings.
 * After binding, it places and scales the loader's own transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterConfigRaw : MonoBehaviour
{
    public RawImage bodyBase;
    public RawImage bodyHighlights;
    public RawImage bodyGradient;
    public RawImage bodyShadows;

    public RawImage headBase;
    public RawImage headGradient;
    public RawImage headHighlight;
    public RawImage headRimlight;
    public RawImage headShadow;
    public RawImage headBlush;
    public RawImage headFacialHair;

    public RawImage shirtFront;
    public RawImage shirtBack;

    public RawImage eyes;
    public RawImage mouth;
    public RawImage nose;

    public RawImage hairFront;
    public RawImage hairFrontShadow;
    public RawImage hairFrontHighlight;

    public RawImage hairBack;
    public RawImage hairBackShadow;
    public RawImage hairBackHighlight;

    public RawImage faceDeco;
    public RawImage earringsBack;
    public RawImage earringsFront;

    /// <summary>
    /// Each loader layer gets the RawImage field of the same name. Adding a layer means adding both
    /// a field and a call here, and an unassigned field is passed on as null.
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
        character.headRimlight.SetRenderer(headRimlight);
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

        character.headFacialHair.SetRenderer(headFacialHair);

        character.earringsBack.SetRenderer(earringsBack);
        character.earringsFront.SetRenderer(earringsFront);

        character.faceDeco.SetRenderer(faceDeco);

        // Runs after all layers are bound. It acts on the loader's transform, not on this
        // component, setting a quarter scale on every axis and moving the loader to the origin of
        // its parent's space.
        character.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        character.transform.localPosition = Vector3.zero;
    }
}
