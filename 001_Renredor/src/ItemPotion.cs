using UnityEngine;

[CreateAssetMenu(fileName = "New ItemPotion", menuName = "Items/Potion")]
public class ItemPotion : Item
{
    // Potions get the "Use" button; the effect is applied when the server confirms the use.
    public override bool IsUsable => true;
}
