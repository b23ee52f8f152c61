using UnityEngine;

class ScoreManager : Singleton<ScoreManager>
{
    public PersistentProperty Diamonds { get; private set; }
    public PersistentProperty Lazers { get; private set; }
    public PersistentProperty Bombs { get; private set; }
    public PersistentProperty Freezes { get; private set; }
    public PersistentProperty AddBalls { get; private set; }
    /// <summary>
    /// Keys "D", "L", "B", "F" and "A" persist each counter; changing one loses the stored value.
    /// </summary>
    private void Start()
    {
        Diamonds = new PersistentProperty("D", 0);
        Lazers = new PersistentProperty("L", 0);
        Bombs = new PersistentProperty("B", 0);
        Freezes = new PersistentProperty("F", 0);
        AddBalls = new PersistentProperty("A", 0);
    }
}
