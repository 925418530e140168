/*
 * Rebuilds a table that pairs each child Image with a key cleaned from its name and a white color,
 * then logs every key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using TMPro;

public class SPUM_PreviewMatchingList : MonoBehaviour
{
    public List<PreviewMatchingElement> matchingTables = new List<PreviewMatchingElement>();

    public void LoadItems()
    {
        // Replaces the list, so repeated calls do not add to old entries.
        matchingTables = new List<PreviewMatchingElement>();

        // Includes inactive children.
        Image[] tmps = GetComponentsInChildren<Image>(true);
        string names = "";
        foreach (var item in tmps)
        {            
            PreviewMatchingElement element = new PreviewMatchingElement();                     
            // Keeps only ASCII letters, Hangul syllables and whitespace, so "Hair_01 (Clone)"
            // becomes "Hair Clone"; two images with the same cleaned name give duplicate keys.
            element.Structure = Regex.Replace(item.name, "[^a-zA-Z가-힣\\s]", "");
            element.image = item;
            element.Color = Color.white;
            
            
            names += element.Structure + "\n";

            matchingTables.Add(element);


        }
        Debug.Log(names);
    }
    

}
