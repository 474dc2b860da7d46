using UnityEngine;

/// <summary>
/// The server's id of a floor item, on the item's root object; the twin of NpcId.
/// </summary>
public class ItemId : MonoBehaviour
{
    [SerializeField]
    private string itemId;

    public void SetItemId(string itemId)
    {
        this.itemId = itemId;
    }

    public string GetItemId()
    {
        return itemId;
    }
}
