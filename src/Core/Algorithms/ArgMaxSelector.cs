/*
 * For each cluster, picks the member with the highest score and maps the cluster to it.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal static class ArgMaxSelector
{
/// <summary>
/// Starts from the first member and replaces it only on a strictly higher score, so ties keep the
/// earliest member; each cluster needs at least one member.
/// </summary>
public static Dictionary<global::Algorithms.Cluster,int>SelectBest(IReadOnlyList<global::Algorithms.Cluster>clusters,Func<int,double>score){Dictionary<global::Algorithms.Cluster,int>best=new();foreach(global::Algorithms.Cluster cluster in clusters){int bestMember=cluster.Members[0];double bestScore=score(bestMember);for(int index=1;index<cluster.Members.Count;index++){double candidateScore=score(cluster.Members[index]);if(candidateScore>bestScore){bestScore=candidateScore;bestMember=cluster.Members[index];}}best[cluster]=bestMember;}return best;}}
}
