// Stand-in for NGUI's EventDelegate (global namespace): a callback, or a target MonoBehaviour + method name, kept in lists and executed, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [NonSerialized] Callback mCachedCallback;
    [NonSerialized] MethodInfo mMethod;
    public bool oneShot = false;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }

    public void Set(Callback call)
    {
        Clear();
        if (call == null) return;
        mCachedCallback = call;
        mTarget = call.Target as MonoBehaviour;
        mMethodName = call.Method.Name;
    }

    public void Clear() { mTarget = null; mMethodName = null; mCachedCallback = null; mMethod = null; }

    public bool Execute()
    {
        if (mCachedCallback != null)
        {
            if (mCachedCallback.Target is UnityEngine.Object o && o == null) return false;
            mCachedCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        if (mMethod == null)
        {
            // Only a method with no parameters is looked up here, unlike NGUI, whose EventDelegate
            // can also call a method that takes parameters filled from its parameter list.
            for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
                mMethod = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (mMethod == null) { Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType()); return false; }
        }
        try { mMethod.Invoke(mTarget, null); }
        catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        return true;
    }

    public override string ToString()
    {
        if (mTarget != null) return mTarget.GetType() + "/" + mMethodName;
        return mCachedCallback != null ? mCachedCallback.Method.Name : null;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            EventDelegate del = list[i];
            if (del != null)
            {
                try { del.Execute(); }
                catch (Exception ex) { Debug.LogException(ex); }
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            ++i;
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate d in list) if (d != null && d.mCachedCallback == callback) return d;
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev) => Add(list, ev, ev != null && ev.oneShot);
    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null) return;
        foreach (EventDelegate d in list) if (d == ev || (d != null && d.mTarget == ev.mTarget && d.mMethodName == ev.mMethodName && d.mCachedCallback == ev.mCachedCallback)) return;
        var copy = new EventDelegate { mTarget = ev.mTarget, mMethodName = ev.mMethodName, mCachedCallback = ev.mCachedCallback, oneShot = oneShot };
        list.Add(copy);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].mCachedCallback == callback) { list.RemoveAt(i); return true; }
        return false;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate d = list[i];
            if (d != null && (d == ev || (ev != null && d.mTarget == ev.mTarget && d.mMethodName == ev.mMethodName && d.mCachedCallback == ev.mCachedCallback)))
            { list.RemoveAt(i); return true; }
        }
        return false;
    }
}
