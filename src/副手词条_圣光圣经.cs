/*
 * Declares 副手词条_圣光圣经 as a 词条base subclass that adds no members of its own.
 */
using UnityEngine;

public class 副手词条_圣光圣经 : 词条base
{

}
