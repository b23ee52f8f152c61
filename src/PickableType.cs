/// <summary>
/// Three pickable kinds; PlusOne is zero, the default value.
/// </summary>
public enum PickableType {
    PlusOne,
    LazerH,
    LazerV
}
