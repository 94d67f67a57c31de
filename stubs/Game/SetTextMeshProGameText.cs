/*
 * Stand-in for the game's own types: SetTextMeshProGameText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class SetTextMeshProGameText : MonoBehaviour
{
    public LocalisedString Text;
}
