/*
 * Stand-in for the game's own types: InteractableBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Holds a prompt label and marker; enabling or disabling interaction does nothing in this stub.
/// </summary>
public class InteractableBase : MonoBehaviour
{
    public void DisableInteraction() {  }
    public void EnableInteraction() {  }
    public InteractableBase.PromptLabels InteractLabel;
    public Transform PromptMarker;
    public enum PromptLabels
    {
        Read,
    }
}
