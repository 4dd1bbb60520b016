using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One layer of a character, drawn by the SpriteRenderer (CharacterConfig) or the RawImage
/// (CharacterConfigRaw) it was handed. A layer with no renderer draws nothing.
/// </summary>
[Serializable]
public class ImageRendererProxy
{
    private SpriteRenderer spriteRenderer;
    private RawImage rawImage;

    public void SetRenderer(SpriteRenderer renderer)
    {
        this.spriteRenderer = renderer;
    }

    public void SetRenderer(RawImage image)
    {
        this.rawImage = image;
    }

    /// <summary>
    /// Anything that is not a Texture2D is cast to Sprite, and that cast throws if it is neither.
    /// </summary>
    public void SetImage(UnityEngine.Object image)
    {
        if (image is Texture2D)
        {
            SetImage((Texture2D)image);
        }
        else
        {
            SetImage((Sprite)image);
        }
    }

    public void SetImage(Texture2D texture)
    {
        if (rawImage != null)
        {
            rawImage.texture = texture;
        }
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }

    public void SetImage(Sprite sprite)
    {
        if (rawImage != null)
        {
            rawImage.texture = sprite.texture;
        }
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }
    }

    public void SetColor(Color color)
    {
        if (rawImage != null)
        {
            rawImage.color = color;
        }
        if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }
    }
}
