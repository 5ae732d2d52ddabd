/*
 * Switches a shop screen between its coin, gem and fuel panels. Each of the three handlers shows
 * its own panel and hides the other two, so after any click exactly one panel is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
    [SerializeField] private GameObject coinShopCanvas; // Coin Shop Panel
    [SerializeField] private GameObject gemShopCanvas;  // Gem Shop Panel
    [SerializeField] private GameObject fuelShopCanvas; // Fuel Shop Panel
    [SerializeField] private Button coinButton;         // Coin Button for activation

    public void OnCoinButtonClicked()
    {
        coinShopCanvas.SetActive(true);
        gemShopCanvas.SetActive(false);
        fuelShopCanvas.SetActive(false);
    }

    public void OnGemButtonClicked()
    {
        coinShopCanvas.SetActive(false);
        gemShopCanvas.SetActive(true);
        fuelShopCanvas.SetActive(false);
    }

    public void OnFuelButtonClicked()
    {
        coinShopCanvas.SetActive(false);
        gemShopCanvas.SetActive(false);
        fuelShopCanvas.SetActive(true);
    }
}
