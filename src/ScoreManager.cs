using UnityEngine;

class ScoreManager : Singleton<ScoreManager>
{
    public PersistentProperty Paws { get; private set; }
    public PersistentProperty Lazers { get; private set; }
    public PersistentProperty Bombs { get; private set; }
    public PersistentProperty Freezes { get; private set; }
    public PersistentProperty AddBalls { get; private set; }
    /// <summary>
    /// Keys "D", "L", "B", "F" and "A" persist each counter; changing one loses the stored value.
    /// Paws is the currency shown as diamonds.
    /// </summary>
    private void Start()
    {
        Paws = new PersistentProperty("D", 0);
        Lazers = new PersistentProperty("L", 0);
        Bombs = new PersistentProperty("B", 0);
        Freezes = new PersistentProperty("F", 0);
        AddBalls = new PersistentProperty("A", 0);
    }
}
