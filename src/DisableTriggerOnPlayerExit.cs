/*
 * Makes this object's collider solid once a Player-tagged collider leaves its trigger.
 */
using UnityEngine;

public class DisableTriggerOnPlayerExit : MonoBehaviour
{
    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            GetComponent<Collider>().isTrigger = false;
        }
    }
}
