/*
 * Fills in a purchase button's label and price texts; the image field is not set here.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseItemButtonUI : MonoBehaviour {
    public Text label;
    public Image image;
    public Text price;

    public void Setup(string label, string price) {
        this.label.text = label;
        this.price.text = price;
    }
}
