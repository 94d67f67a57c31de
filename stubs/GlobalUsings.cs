/*
 * Namespaces every stand-in file may use: the stand-ins refer to each other across the areas they stand in for.
 */
global using BepInEx;
global using BepInEx.Configuration;
global using BepInEx.Logging;
global using GlobalEnums;
global using HutongGames.PlayMaker;
global using HutongGames.PlayMaker.Actions;
global using Silksong.FsmUtil;
global using TMProOld;
global using TeamCherry.Localization;
global using TeamCherry.NestedFadeGroup;
global using Unity.Collections;
global using UnityEngine;
global using UnityEngine.AddressableAssets;
global using UnityEngine.AddressableAssets.ResourceLocators;
global using UnityEngine.Audio;
global using UnityEngine.Events;
global using UnityEngine.Experimental.Rendering;
global using UnityEngine.ResourceManagement;
global using UnityEngine.ResourceManagement.AsyncOperations;
global using UnityEngine.ResourceManagement.ResourceLocations;
global using UnityEngine.ResourceManagement.ResourceProviders;
global using UnityEngine.SceneManagement;
global using UnityEngine.U2D;
global using Object = UnityEngine.Object;
global using Random = UnityEngine.Random;
