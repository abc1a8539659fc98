/*
 * Shared static helpers, mostly extension methods: random picks from collections, hour/minute time
 * strings, nav-mesh nearest waypoint search, delayed and next-frame actions, display strings for
 * temperaments and months, vector comparison, texture scaling and chapter-dependent values. The
 * date and chapter helpers read global state from BehaviourSingleton<Localization> and
 * BalanceSingleton<ChaptersSettings>, so those objects must exist when they are called. The
 * waypoint helpers rank candidates by walking distance along a computed NavMeshPath, not by
 * straight-line distance.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class Misc
{
    #region enumerable/array/list

    /// <summary>
    /// Возвращает рандомный элемент из IEnumerable
    /// </summary>
    public static T RandomElement<T>(this IEnumerable<T> _enumerable)
    {
        // A null or empty sequence yields default(T), which is null for reference types; otherwise
        // the sequence is copied to an array once and the pick is made from that.
        if (_enumerable == null || !_enumerable.Any())
        {
            return default(T);
        }
        return RandomElement(_enumerable.ToArray());
    }

    /// <summary>
    /// Возвращает рандомный элемент из массива
    /// </summary>
    public static T RandomElement<T>(T[] _array)
    {
        if (_array == null || !_array.Any())
        {
            return default(T);
        }
        // The int overload of Random.Range excludes its maximum, so the index falls in
        // 0..Length-1.
        return _array[UnityEngine.Random.Range(0, _array.Length)];
    }

    internal static string FormatTimeHMS(int seconds)
    {
        // Hours are not wrapped at 24: 3725 gives 01:02:05 and 90000 gives 25:00:00.
        var hours = seconds / 3600;
        var minutes = (seconds / 60) % 60;
        var secondsLeft = seconds % 60;

        var result = string.Empty;

        result += hours.ToString("00") + ":";
        result += minutes.ToString("00") + ":";
        result += secondsLeft.ToString("00");

        return result;
    }

    internal static string FormatTimeHM(int seconds)
    {
        // Same split as FormatTimeHMS, but the seconds are dropped without rounding, so both 3725
        // and 3779 give 01:02.
        var hours = seconds / 3600;
        var minutes = (seconds / 60) % 60;
        var secondsLeft = seconds % 60;

        var result = string.Empty;

        result += hours.ToString("00") + ":";
        result += minutes.ToString("00");

        return result;
    }


    public static T RandomElement<T>(List<T> _list)
    {
        // Picks uniformly from index 0 to Count-1.
        return _list[UnityEngine.Random.Range(0, _list.Count)];
    }

    #endregion

    #region ways

    public static WayPoint GetNearestValid(this IEnumerable<WayPoint> _way_points, Vector3 _from, Npc _holder)
    {
        // Keeps only waypoints that are free or already held by this Npc, then ranks them through
        // the overload that uses all areas (-1).
        return _way_points.Where(w => w.Holder == null || w.Holder == _holder).ToList().GetNearestValid(_from);
    }

    public static WayPoint GetNearestValid(this IEnumerable<WayPoint> _way_points, Vector3 _from, int _mask = -1)
    {
        return _way_points.GetNearest(_from, _mask);
    }

    private static WayPoint GetNearest(this IEnumerable<WayPoint> _way_points, Vector3 _from, int _mask = -1)
    {
        // OrderBy evaluates each key once, so one path is computed per waypoint; an empty sequence
        // gives null.
        return _way_points.OrderBy(w => w.DistanceTo(_from, _mask)).FirstOrDefault();
    }

    private static float DistanceTo(this WayPoint wp, Vector3 to, int mask = -1)
    {
        // Walking distance from 'to' to the waypoint is the sum of the segments between path
        // corners: corners (0,0,0), (3,0,0), (3,4,0) give 3 + 4 = 7.
        var path = new NavMeshPath();
        var has_path = NavMesh.CalculatePath(to, wp.transform.position, mask, path);
        if (has_path && path.status == NavMeshPathStatus.PathComplete)
        {
            var corners = path.corners;
            var distance = 0f;
            var count = corners.Length;

            if (count > 1)
            {
                for (var i = 1; i < count; i++)
                {
                    distance += Vector3.Distance(corners[i], corners[i - 1]);
                }
            }

            return distance;
        }

        // Unreachable or partial paths return float.MaxValue, so those waypoints sort after every
        // reachable one.
        return float.MaxValue;
    }
    #endregion

    #region delays

    //Utility to start an action after n seconds.
    public static void DelayedAction(this MonoBehaviour o, float sec, Action action, bool real_time = false)
    {
        // The coroutine runs on o, so disabling or destroying o stops it before the action is
        // called.
        o.StartCoroutine(DelayCoroutine(sec, action, real_time));
    }

    private static IEnumerator DelayCoroutine(float sec, Action action, bool real_time)
    {
        // With real_time, the wait uses unscaled time and still elapses while Time.timeScale is 0;
        // WaitForSeconds uses scaled time.
        if (real_time)
        {
            var start = Time.unscaledTime;
            while (Time.unscaledTime < start + sec)
            {
                yield return new YieldInstruction();
            }
        }
        else
        {
            yield return new WaitForSeconds(sec);
        }

        action();
    }

    #endregion

    #region Enum.ToString

    public static string ConvertToString(this NPCType.NPCTypes type)
    {
        switch (type)
        {
            case NPCType.NPCTypes.Sanguine:
                return LC.T(SingleLocalizationString.S315_Temperament_Sanguine);
            case NPCType.NPCTypes.Phlegmatic:
                return LC.T(SingleLocalizationString.S316_Temperament_Phlegmatic);
            case NPCType.NPCTypes.Holeric:
                return LC.T(SingleLocalizationString.S317_Temperament_Holeric);
            case NPCType.NPCTypes.Melancholic:
                return LC.T(SingleLocalizationString.S318_Temperament_Melancholic);
            default:
                // Any value other than the four listed types gives the fixed text Unknown.
                return "Unknown";
        }
    }

    public static string MonthToString(int month)
    {
        // All twelve names are looked up on every call. Month 3 reads element 2, and values
        // outside 1..12 return the fixed error text.
        var monthsNames = new[]
        {
            LC.T(131), LC.T(132), LC.T(133), LC.T(134), LC.T(135), LC.T(136), LC.T(137), LC.T(138), LC.T(139), LC.T(140),
            LC.T(141), LC.T(142)
        };

        if (month > 0 && month <= 12)
        {
            return monthsNames[month - 1];
        }
        return "Error month number";
    }

    #endregion

    public static bool Approximately(Vector3 v1, Vector3 v2)
    {
        // Each component is compared with Mathf.Approximately, and the vectors match only if all
        // of them do.
        return Mathf.Approximately(v1.x, v2.x) && Mathf.Approximately(v1.y, v2.y) && Mathf.Approximately(v1.z, v2.z);
    }

    public static bool Approximately(Vector2 v1, Vector2 v2)
    {
        return Mathf.Approximately(v1.x, v2.x) && Mathf.Approximately(v1.y, v2.y);
    }

    public static void Modify<T>(this IEnumerable<T> _collection, Action<T> _modifier)
    {
        foreach (var i in _collection)
        {
            _modifier(i);
        }
    }

    public static void ModifyIndexed<T>(this IEnumerable<T> _collection, Action<T, int> _modifier)
    {
        var i = 0;
        foreach (var item in _collection)
        {
            // Indices start at 0 and follow enumeration order.
            _modifier(item, i++);
        }
    }

    public static IEnumerable<T> Append<T>(this IEnumerable<T> _collection, T element)
    {
        // Lazy: nothing is concatenated until the result is enumerated.
        return _collection.Concat(new[] { element });
    }

    public static IEnumerable<T> GetAllObjectsInScene<T>() where T : MonoBehaviour
    {
        // FindObjectsOfTypeAll also returns assets such as prefabs; requiring a scene with root
        // objects limits the result to objects in loaded scenes.
        return Resources.FindObjectsOfTypeAll<T>() // get all objects of T even inactive
           .Where(obj => 
               obj.gameObject.scene.rootCount > 0);
    }

    #region date 
    public static string ToString(this DateTime _this, bool withTime = false)
    {
        // "d" is the culture's short date pattern, and "G" adds the long time. This method is
        // reached only with the bool argument, since a plain ToString() binds to DateTime's own
        // method.
        var format = withTime ? "G" : "d";
        var cultureInfo = new CultureInfo(BehaviourSingleton<Localization>.instance.currentLanguage.ToCultureName());
        return _this.ToString(format, cultureInfo);
    }

    public static string ToCultureName(this SystemLanguage _this)
    {
        var language = BehaviourSingleton<Localization>.instance.m_Settings.SupportedLanguages.FirstOrDefault(l=>l.Lang == _this);
        // Languages not listed in SupportedLanguages fall back to en-US.
        return language == null ? "en-US" : language.CultureName;
    }
    #endregion

    public static void MeasureTime(Action action, string message = "")
    {
        var time = DateTime.Now.Ticks;

        action();

        // Ticks are 100 ns units, so dividing by 10000 gives whole milliseconds; the result is
        // logged through Debug.LogError.
        Debug.LogError(string.Format("{0} Execution time: {1} ms", message, (DateTime.Now.Ticks - time) / 10000L));
    }

    public static Texture2D ScaleToSize(this Texture2D _this, int width = -1, int height = -1)
    {
        // When one size is negative, the other sets a uniform ratio: a 200x100 texture with height
        // 50 gives Scale(0.5) and a 100x50 result. When both are negative, it returns null.
        if (width < 0 && height < 0)
        {
            return null;
        }

        if (width < 0)
        {
            return _this.Scale((float) height/_this.height);
        }

        if (height < 0)
        {
            return _this.Scale((float)width/_this.width);
        }

        // Each target pixel samples the source bilinearly at normalized coordinates j/width and
        // i/height, and Apply uploads all pixels once at the end.
        var result = new Texture2D(width, height, _this.format, false);
        for (var i = 0; i < result.height; ++i)
        {
            for (var j = 0; j < result.width; ++j)
            {
                var newColor = _this.GetPixelBilinear((float)j / (float)result.width, (float)i / (float)result.height);
                result.SetPixel(j, i, newColor);
            }
        }
        result.Apply();
        return result;
    }

    public static Texture2D Scale(this Texture2D _this, float ratio)
    {
        // Sizes are truncated toward zero, so 101 px times 0.5 gives 50.
        return _this.ScaleToSize((int)(_this.width * ratio), (int)(_this.height * ratio));
    }

    public static string GetFullName(this Component _this)
    {
        var result = _this.name;
        // Walks up to the root, prepending each parent: a component on C under A/B gives A/B/C.
        for (var parent = _this.transform.parent; parent; parent = parent.parent)
        {
            result = parent.name + "/" + result;
        }

        return result;
    }


    ///<summary>
    ///Возвращает значение в зависимости от текущей главы.
    /// </summary>
    public static T GetChapterValue<T>(this T _this, Dictionary<ChaptersSettings.Chapters, T> chaptersValues)
    {
        var chapter = BalanceSingleton<ChaptersSettings>.instance.CurrentChapter;
        // Falls back to the receiver itself when the dictionary is null or has no entry for the
        // current chapter.
        return chaptersValues == null || !chaptersValues.ContainsKey(chapter) ? _this : chaptersValues[chapter];
    }

    public static void SetChapterValue<T>(this T _this, ref Dictionary<ChaptersSettings.Chapters, T> chaptersValues, T value)
    {
        // The dictionary is passed by ref so that a newly created one reaches the caller; _this
        // itself is not read.
        if (chaptersValues == null)
        {
            chaptersValues = new Dictionary<ChaptersSettings.Chapters, T>();
        }

        var chapter = BalanceSingleton<ChaptersSettings>.instance.CurrentChapter;
        chaptersValues[chapter] = value;
    }

    public static T InstantiateWithUniqueName<T>(this T objectToInstantiate) where T : UnityEngine.Object
    {
        var result = UnityEngine.Object.Instantiate(objectToInstantiate);
        // Appends the instance ID, which differs for each live object, to the name Instantiate
        // gave the copy.
        result.name += result.GetInstanceID();

        return result;
    }

    public static void NextFrame(this MonoBehaviour o, Action action)
    {
        o.StartCoroutine(NextFrame(action));
    }

    private static IEnumerator NextFrame(Action action)
    {
        // Two end-of-frame waits, so the action runs at the end of the frame after the call.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        action();
    }


    public static bool Is<T>(this object _this)
    {
        // A null receiver gives false for Is and true for IsNot.
        return _this is T;
    }

    public static bool IsNot<T>(this object _this)
    {
        return !_this.Is<T>();
    }
}
