using UnityEngine;

/// <summary>
/// The menu's character. Each body part is a child object named after the part, whose own children
/// are that part's variants, one of them active at a time.
/// </summary>
public class PlayerCharacterCustomized : MonoBehaviour
{
    public enum BodyPartType
    {
        Color,
        Hat,
        Hair,
        Eyebrow,
        Pant,
        Shoe,
        Gloves,
        Backpack,
        Glasses,
        Outwear,
        Mustache,
    }

    /// <summary>
    /// Moves the part on to its next variant, wrapping round after the last.
    /// </summary>
    public void changeBodyPart(BodyPartType bodyPartType)
    {
        Transform part = transform.Find(bodyPartType.ToString());
        int current = 0;
        for (int i = 0; i < part.childCount; i++)
        {
            if (part.GetChild(i).gameObject.activeSelf)
            {
                current = i;
            }
        }
        part.GetChild(current).gameObject.SetActive(false);
        part.GetChild((current + 1) % part.childCount).gameObject.SetActive(true);
    }
}
