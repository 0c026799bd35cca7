/*
 * Picks a map and an optional password for a new game. The previous and next buttons cycle through
 * allMaps with wrap-around and refresh the icon and name. The password field stores its trimmed
 * text when editing ends. Other code reads the result through GetSelectedMap and GetPassword.
 * Start shows the map at index 0, so allMaps needs at least one entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateGame : MonoBehaviour
{
    public Map[] allMaps;

    [Header("Components")]
    public Image mapIcon;
    public TextMeshProUGUI mapNameText;
    public TMP_InputField passwordField;
    private string password;

    private int selectedMap;


    // Start is called before the first frame update
    void Start()
    {
        selectedMap = 0;

        password = "";

        passwordField.onEndEdit.AddListener(UpdatePassword);

        UpdateMapInfo();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void UpdatePassword(string text)
    {
        text = text.Trim();

        // Whitespace-only input leaves the password empty.
        if (text.Length > 0)
        {
            password = text;
        }
        else
        {
            password = "";
        }
    }


    private void UpdateMapInfo()
    {
        mapIcon.sprite = allMaps[selectedMap].mapIcon;
        mapNameText.text = allMaps[selectedMap].mapName;
    }

    public void ShowNextMap()
    {
        // The index wraps at both ends: with 3 maps, next from 2 goes to 0.
        if(selectedMap < (allMaps.Length - 1))
        {
            selectedMap++;
        }
        else
        {
            selectedMap = 0;
        }
        UpdateMapInfo();
    }

    public void ShowPreviousMap()
    {
        if (selectedMap > 0)
        {
            selectedMap--;
        }
        else
        {
            // Previous from 0 goes to the last map, index 2 with 3 maps.
            selectedMap = allMaps.Length - 1;
        }
        UpdateMapInfo();
    }

    public Map GetSelectedMap()
    {
        return allMaps[selectedMap];
    }

    public string GetPassword()
    {
        return password;
    }
}
