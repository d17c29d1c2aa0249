/*
 * Relays Unity's Awake, Start, OnEnable, OnDisable and OnDestroy messages to Action properties
 * that other code assigns, calling each only when it is set.
 */
using UnityEngine;
using System;

public class DoOnMonoBehaviourCallback : MonoBehaviour
{
    public Action onAwake{get;set;}

    public Action onStart{get;set;}

    public Action onEnable{get;set;}

    public Action onDisable{get;set;}

    public Action onDestroy{get;set;}

    /// <summary>
    /// When this component is added with AddComponent, Awake and OnEnable run inside that call,
    /// before the caller can assign onAwake or onEnable.
    /// </summary>
    void Awake()
    {
        if( onAwake != null )
        {
            onAwake();
        }
    }

    void Start()
    {
        if( onStart != null )
        {
            onStart();
        }
    }

    void OnEnable()
    {
        if( onEnable != null )
        {
            onEnable();
        }
    }

    void OnDisable()
    {
        if( onDisable != null )
        {
            onDisable();
        }
    }

    void OnDestroy()
    {
        if( onDestroy != null )
        {
            onDestroy();
        }
    }
}
