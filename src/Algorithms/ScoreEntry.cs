namespace Algorithms
{
    /// <summary>
    /// Name with score; TopScores stores the accumulated total here.
    /// </summary>
    internal struct ScoreEntry
    {
        public string Name;
        public double Score;

        public ScoreEntry(string name, double score)
        {
            Name = name;
            Score = score;
        }
    }
}
