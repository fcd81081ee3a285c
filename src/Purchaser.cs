using UnityEngine;

/// <summary>
/// Kept across scenes: the shop, opened and closed from the game's buttons.
/// </summary>
public class Purchaser : MonoBehaviour
{
    public static Purchaser instance;
    public GameObject shopWindow;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void OpenShop()
    {
        shopWindow.SetActive(true);
    }

    public void CloseShop()
    {
        shopWindow.SetActive(false);
    }
}
