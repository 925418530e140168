/*
 * Serializable data for one talent-graph node: its stat changes, cost, rank limit, and the other
 * nodes (with minimum ranks) it requires.
 */
using System;
using UnityEngine;


[Serializable]
public class TalentNode
{
    public string id;                 
    public string titleLocKey;        
    public string descLocKey;         
    public TalentNodeType type;
    public TalentRarity rarity;

    public Vector2 coord;             
    public string skillName;          
    public StatMod[] mods;            
    public int cost = 1;              
    /// <summary>
    /// TalentNodeClick treats a value below 1 as 1 when it syncs a talent's max points.
    /// </summary>
    public int maxRank = 1;           

    public Requirement[] requires;    
    public bool isSpecial;            
    public int tier;                  

    public Sprite icon;               
}


[Serializable]
public class StatMod
{
    public StatType stat;
    public float value;
    public ModScale scale;
}

[Serializable]
public class Requirement
{
    public string nodeId;
    public int minRank = 1;
}
