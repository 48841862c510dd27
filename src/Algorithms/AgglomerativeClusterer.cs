/*
 * Groups integer items into clusters by repeatedly merging the two clusters with the highest
 * average pairwise similarity. Merging stops once no pair scores strictly above the threshold.
 * Build starts with one single-item Cluster per item. Each pass scores every pair of clusters
 * through AverageSimilarity, folds the best pair into the lower-indexed cluster and removes the
 * other one.
 */
using System;
using System.Collections.Generic;

namespace Algorithms
{
    /// <summary>
    /// Merges clusters by average similarity until no pair exceeds the threshold.
    /// </summary>
    internal sealed class AgglomerativeClusterer
    {
        public static List<Cluster> Build(IReadOnlyList<int> items, Func<int, int, double> similarity, double threshold)
        {
            var clusters = new List<Cluster>();
            foreach (int item in items)
            {
                var cluster = new Cluster();
                cluster.Members.Add(item);
                clusters.Add(cluster);
            }

            bool merged = true;
            while (merged)
            {
                merged = false;
                // Seeding best with the threshold means only pairs scoring strictly above it are
                // chosen, and ties keep the earliest pair found.
                double best = threshold;
                int left = -1;
                int right = -1;
                for (int i = 0; i < clusters.Count; i++)
                {
                    for (int j = i + 1; j < clusters.Count; j++)
                    {
                        double score = AverageSimilarity(clusters[i], clusters[j], similarity);
                        if (score > best)
                        {
                            best = score;
                            left = i;
                            right = j;
                        }
                    }
                }
                if (left >= 0)
                {
                    // right is always greater than left, so removing right leaves the merged
                    // cluster's index unchanged; Score records the average similarity at which
                    // this merge happened.
                    clusters[left].Members.AddRange(clusters[right].Members);
                    clusters[left].Score = best;
                    clusters.RemoveAt(right);
                    merged = true;
                }
            }
            return clusters;
        }

        private static double AverageSimilarity(Cluster first, Cluster second, Func<int, int, double> similarity)
        {
            double sum = 0;
            int pairs = 0;
            foreach (int a in first.Members)
            {
                foreach (int b in second.Members)
                {
                    sum += similarity(a, b);
                    pairs++;
                }
            }
            // An empty cluster gives 0 instead of dividing by zero; e.g. members {1,2} against {3}
            // average sim(1,3) and sim(2,3).
            return pairs != 0 ? sum / pairs : 0;
        }
    }
}
