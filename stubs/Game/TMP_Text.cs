/*
 * Stand-in for the game's own types: TMProOld.TMP_Text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace TMProOld
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
