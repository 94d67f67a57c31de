/*
 * Stand-in for the game's own types: DialogueBox — the conversation box; nothing is shown here,
 * so a conversation ends as soon as it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
/// <summary>The conversation box.</summary>
public class DialogueBox : MonoBehaviour
{
    /// <summary>Starts a conversation; with no box to read it in, it ends at once and the instigator is told.</summary>
    public static void StartConversation(string text, NPCControlBase instigator, bool overrideContinue, DialogueBox.DisplayOptions displayOptions)
    {
        if (instigator != null) instigator.OnEndDialogue();
    }
    /// <summary>How the text is shown.</summary>
    public struct DisplayOptions
    {
        /// <summary>The text's alignment.</summary>
        public TextAlignmentOptions Alignment;
        /// <summary>Whether the box's decorations show.</summary>
        public bool ShowDecorators;
        /// <summary>The text's colour.</summary>
        public Color TextColor;
    }
}
