using UnityEngine.UI;

/// <summary>
/// An Image drawn inside a circle (the players' heads).
/// </summary>
public class CircleImage : Image
{
}
