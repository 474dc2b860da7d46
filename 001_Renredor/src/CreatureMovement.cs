using Networkshared.Packets.ServerClient;
using UnityEngine;

/// <summary>
/// Start and Update do nothing; the creature is not moved from here.
/// </summary>
public class CreatureMovement : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    { 
    }
}
