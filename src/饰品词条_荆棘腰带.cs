/*
 * Declares 饰品词条_荆棘腰带 as a 词条base subclass that adds no members of its own.
 */
using UnityEngine;

public class 饰品词条_荆棘腰带 : 词条base
{

}
