/*
 * Shows a row of morph choices for a tier and applies the one the player clicks. SetTier rebuilds
 * the row from MorphManager's list, fills each prefab copy's second Image and first three Text
 * components, and wires its button to SelectForm. Choosing hides the picker, and its OnDisable
 * then restores the regular UI and releases the pause that OnEnable took.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class EvolutionPicker : MonoBehaviour
{
    [SerializeField] private Canvas regularUI;

    [SerializeField] private GameObject optionPrefab;

    [SerializeField] private Beast player;

    [SerializeField] private GameObject optionHolder;

    void Start()
    {
        SetTier(0);
    }

    public void SetTier(int tier)
    {
        var options = MorphManager.Instance.GetTierMorphs(tier);

        //clear existing options
        foreach (Transform child in optionHolder.transform) Destroy(child.gameObject);

        const int gap = 700;
        // The 700 units are split evenly by option count: three options give a gap of 233, and (i
        // - 1) places them at -233, 0 and 233.
        int morphGap = gap / options.Count;
        for (int i = 0; i < options.Count; i++)
        {
            var option = options[i];
            GameObject currentOption = Instantiate(optionPrefab, Vector3.zero, gameObject.transform.rotation,
                optionHolder.transform);
            currentOption.transform.localPosition = new Vector3((i - 1) * morphGap, 0, 0);
            currentOption.GetComponentsInChildren<Image>()[1].sprite = option.image;
            Text[] textBoxes = currentOption.GetComponentsInChildren<Text>();
            textBoxes[0].text = option.morphName;
            textBoxes[1].text = option.description;
            textBoxes[2].text = ToTitle(option.ability.ToString());

            currentOption.GetComponent<Button>().onClick.AddListener(() => { SelectForm(option); });
        }
    }

    static string ToTitle(string str)
    {
        // Inserts a space at each lower-to-upper case boundary, so "DoubleJump" becomes "Double
        // Jump".
        return Regex.Replace(str, @"[a-z][A-Z]", m => m.Value[0] + " " + m.Value[1]);
    }

    private void SelectForm(MorphType type)
    {
        gameObject.SetActive(false);
        player.MorphIntoType(type);
    }

    private void OnEnable()
    {
        regularUI.gameObject.SetActive(false);
        StateManager.Instance.Pause();
    }

    private void OnDisable()
    {
        regularUI.gameObject.SetActive(true);
        StateManager.Instance.UnPause();
    }
}
