/*
 * Declares a bullet type with an empty body, so it behaves exactly as 子弹Base.
 */
using UnityEngine;

    public class 猎魂标记_子弹 : 子弹Base
    {
    }
