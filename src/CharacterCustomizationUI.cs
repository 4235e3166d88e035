/*
 * Wires each customization button to one call on the assigned character, passing the body part
 * that button picks, and logs each click. No state is kept here; what a click actually changes is
 * decided by changeBodyPart.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterCustomizationUI : MonoBehaviour
{
    /// <summary>
    /// Every listener calls through this reference, so it must be assigned in the Inspector or each
    /// click throws.
    /// </summary>
    [SerializeField] private PlayerCharacterCustomized playerCharacterCustomized;
    /// <summary>
    /// Each button must be assigned too; a missing one makes Awake throw and skips all listeners
    /// after it.
    /// </summary>
    [SerializeField] private Button colorButton;
    [SerializeField] private Button hatButton;
    [SerializeField] private Button hairButton;
    [SerializeField] private Button eyebrowButton;
    [SerializeField] private Button pantsButton;
    [SerializeField] private Button shoesButton;
    [SerializeField] private Button glovesButton;
    [SerializeField] private Button backpackButton;
    [SerializeField] private Button glassesButton;
    [SerializeField] private Button outwearButton;
    [SerializeField] private Button mustacheButton;

    /// <summary>
    /// Awake runs once per instance, so each button gets exactly one listener, ready before the
    /// first frame.
    /// </summary>
    private void Awake()
    {
        colorButton.onClick.AddListener(() =>
        {
            // Only the enum value differs between handlers; adding a part needs another button
            // field and another listener like these.
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Color);
            Debug.Log("Color button clicked");
        });
        hatButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Hat);
            Debug.Log("Hat button clicked");
        });
        hairButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Hair);
            Debug.Log("Hair button clicked");
        });
        eyebrowButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Eyebrow);
            Debug.Log("Eyebrow button clicked");
        });
        pantsButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Pant);
            Debug.Log("Pant button clicked");
        });
        shoesButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Shoe);
            Debug.Log("Shoe button clicked");
        });
        glovesButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Gloves);
            Debug.Log("Gloves button clicked");
        });
        backpackButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Backpack);
            Debug.Log("Backpack button clicked");
        });
        glassesButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Glasses);
            Debug.Log("Glasses button clicked");
        });

        mustacheButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Mustache);
            Debug.Log("Mustache button clicked");
        });

        // Outwear is wired last although its field comes earlier; the order does not matter
        // because each button has its own listener.
        outwearButton.onClick.AddListener(() =>
        {
            playerCharacterCustomized.changeBodyPart(PlayerCharacterCustomized.BodyPartType.Outwear);
            Debug.Log("Outwear button clicked");
        });
    }
}
