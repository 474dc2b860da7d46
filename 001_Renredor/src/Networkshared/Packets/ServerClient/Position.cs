namespace NetworkShared.Packets.ServerClient;

/// <summary>
/// A world position. It always travels as three floats, X, Y, Z, inside the packet that carries it.
/// </summary>
public struct Position
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }

    public Position(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}
