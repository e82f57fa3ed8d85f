/*
 * Callback type that receives one string and returns nothing.
 */
using UnityEngine;
using System;

public delegate void OnRequestCompleted(String data);
