using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scene singleton holding the world's morphs: the choices of each tier, when a beast may evolve and
/// which morph an enemy spawns as.
/// </summary>
public class MorphManager : MonoBehaviour
{
    public static MorphManager Instance { get; private set; }

    [SerializeField] private MorphType[] morphs;
    /// <summary>
    /// Essence a beast needs to evolve, indexed by its tier.
    /// </summary>
    [SerializeField] private int[] essenceToEvolve;
    /// <summary>
    /// Each step of this distance from the world's centre, where the manager stands, spawns enemies
    /// one tier higher.
    /// </summary>
    [SerializeField] private float tierDistance = 30f;

    void Awake()
    {
        Instance = this;
    }

    public List<MorphType> GetTierMorphs(int tier)
    {
        return morphs.Where(morph => morph.tier == tier).ToList();
    }

    public int GetHighestTier()
    {
        return morphs.Max(morph => morph.tier);
    }

    public bool CanEvolve(Beast beast)
    {
        return beast.Tier < GetHighestTier() && beast.EssencePoints >= essenceToEvolve[beast.Tier];
    }

    public MorphType GetMorphTypeForEnemy(Vector3 position)
    {
        int tier = Mathf.Min((int) ((position - transform.position).magnitude / tierDistance), GetHighestTier());
        List<MorphType> options = GetTierMorphs(tier);
        return options[Random.Range(0, options.Count)];
    }
}
