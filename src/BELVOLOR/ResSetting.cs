/*
 * Serializable data class with a single public string field, ResVersion, holding a resource
 * version.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using Hashtable = System.Collections.Hashtable;
using BestHTTP;
using System;
using DG.Tweening;
using UnityEngine.UI;
using MMLib;

namespace BELVOLOR {
[System.Serializable]
public class ResSetting
{
	public string ResVersion;
}
}
