using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

/// The program's start: loads the main scene on the stand-in engine, runs the frame loop and reads
/// the player's input as typed lines (README, "Playing"):
///   Type.Method args          calls the public method on the live component of that type, as the
///                             scene's button would (int or text arguments after spaces)
///   Type@object.Method args   the same on the component whose object has that name
///   Type#2.Method args        the same on the third live one (counted from 0, in scene order)
///   wait 30                   lets 30 seconds of game time pass
///   key F5                    taps the key (a KeyCode name; Mouse1 the right button): down, then up
///   hold LeftShift            keeps the key down; release LeftShift lets it go
///   pointer 640 360           puts the pointer at that screen point (pixels from the bottom left,
///                             as Input.mousePosition), where a following key Mouse0 clicks;
///   pointer 种植槽#1            the pointer moves onto the live object of that name (a hover)
///   set 音效音量控件 0.2       sets the widget on the live object of that name (a Slider's value, a
///                             Toggle's isOn, a dropdown's index, an input field's text), raising its
///                             change event as a player's drag, pick or typing would
///   click 外域按钮            clicks the live object of that name (a button) as a player would; or
///                             the one carrying a script of that name (click 建筑槽); 购买#1 the second;
///                             click 格子 right, with the right button
///   drag 任务UI 200 0 right   drags the live object of that name by that many pixels (x y), with the
///                             left button or, with right, the right one
/// After each line it prints the on-screen texts that changed; at the end of input the game quits
/// through its own exit (Application.Quit), which saves.
public static class 启动
{
    public static int Main()
    {
        运行(Console.In, Console.Out);
        return 0;
    }

    public static void 运行(TextReader 输入, TextWriter 输出)
    {
        主场景.注册();
        Engine.Boot(主场景.名称, typeof(GamePlay).Assembly);
        if (Environment.GetEnvironmentVariable("START_TRACE") != null) Debug.unityLogger.logEnabled = true;
        var 屏幕 = new Dictionary<TMP_Text, string>();
        var 文本 = new Dictionary<UnityEngine.UI.Text, string>();
        int 已报异常 = 0;
        void 等(float 秒) => Engine.Run((int)Math.Ceiling(秒 / Engine.FrameStep));
        void 报告()
        {
            foreach (TMP_Text t in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
                if (!屏幕.TryGetValue(t, out string 旧) || 旧 != t.text)
                {
                    屏幕[t] = t.text;
                    if (!string.IsNullOrEmpty(t.text)) 输出.WriteLine("  " + t.name + ": " + t.text);
                }
            foreach (UnityEngine.UI.Text t in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
                if (!文本.TryGetValue(t, out string 旧) || 旧 != t.text)
                {
                    文本[t] = t.text;
                    if (!string.IsNullOrEmpty(t.text)) 输出.WriteLine("  " + t.name + ": " + t.text);
                }
            for (; 已报异常 < Engine.Exceptions.Count; 已报异常++)
                输出.WriteLine("  ! " + (Environment.GetEnvironmentVariable("START_TRACE") != null ? Engine.Exceptions[已报异常].ToString() : Engine.Exceptions[已报异常].GetType().Name + ": " + Engine.Exceptions[已报异常].Message.Split('\n')[0]));
        }
        等(1f);
        报告();
        string 行;
        while (!Engine.HasQuit && (行 = 输入.ReadLine()) != null)
        {
            行 = 行.Trim();
            if (行.Length == 0 || 行.StartsWith("#")) continue;
            输出.WriteLine("> " + 行);
            string[] 词 = 行.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (词[0] == "wait")
                等(词.Length > 1 ? float.Parse(词[1]) : 1f);
            else
            {
                string 错 = 词[0] == "key" || 词[0] == "hold" || 词[0] == "release" ? 按键(词)
                    : 词[0] == "set" ? 设值(行.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries))
                    : 词[0] == "click" ? 点击(词)
                    : 词[0] == "drag" ? 拖动(词)
                    : 词[0] == "pointer" ? 指针(词)
                    : 调用(词);
                if (错 != null) 输出.WriteLine("  ? " + 错);
                等(0.5f);
            }
            报告();
        }
        Application.Quit();
        Engine.Step();
        报告();
    }

    /// `key K` (a tap: down in one frame, still held in the next, then up), `hold K`, `release K`:
    /// the game sees a press in GetKeyDown during the next frame, a release in GetKeyUp during the
    /// frame after it.
    static string 按键(string[] 词)
    {
        if (词.Length < 2 || !Enum.TryParse(词[1], out KeyCode 键)) return "expected " + 词[0] + " KeyCode";
        if (词[0] != "release") Engine.PressKey(键);
        if (词[0] == "key") Engine.Run(2);
        if (词[0] != "hold") Engine.ReleaseKey(键);
        return null;
    }

    /// `pointer x y`: the pointer moves to that screen point; the game reads it in Input.mousePosition.
    /// `pointer object`: it moves onto the live object of that name (or carrying that script).
    static string 指针(string[] 词)
    {
        if (词.Length == 2)
        {
            GameObject 物体 = 找物体(词[1]);
            if (物体 == null) return "no live object " + 词[1];
            try { UnityEngine.EventSystems.EventSystem.current.Hover(物体); }
            catch (Exception e) { return 报错(e); }
            return null;
        }
        if (词.Length < 3 || !两数(词[1], 词[2], out float x, out float y)) return "expected pointer x y";
        Engine.SetMousePosition(new Vector3(x, y, 0f));
        return null;
    }

    /// `set object value`: the widget on the live object of that name takes the value; of two live ones
    /// (the bag's and the codex's search box), the one drawn on top, the later in the hierarchy.
    static string 设值(string[] 词)
    {
        if (词.Length < 2) return "expected set object value";
        string 值 = 词.Length > 2 ? 词[2] : "";
        UnityEngine.UI.Selectable 控件 = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Selectable>()
            .Where(c => c.name == 词[1] && (c is UnityEngine.UI.Slider || c is UnityEngine.UI.Toggle || c is TMP_Dropdown || c is TMP_InputField))
            .OrderBy(c => 绘制序(c.transform), StringComparer.Ordinal).LastOrDefault();
        if (控件 == null) return "no live widget " + 词[1];
        var 文化 = System.Globalization.CultureInfo.InvariantCulture;
        try
        {
            switch (控件)
            {
                case UnityEngine.UI.Slider s: s.value = float.Parse(值, 文化); break;
                case UnityEngine.UI.Toggle t: t.isOn = bool.Parse(值); break;
                case TMP_Dropdown d: d.value = int.Parse(值, 文化); break;
                case TMP_InputField f:
                    f.text = 值;
                    f.onEndEdit.Invoke(f.text);   // the typing ends as the field loses focus
                    break;
            }
        }
        catch (FormatException e) { return e.Message; }
        catch (Exception e) { return 报错(e); }
        return null;
    }

    /// Where an object stands in the hierarchy, which draws it: its sibling places from the root down.
    static string 绘制序(Transform t) => t == null ? "" : 绘制序(t.parent) + t.GetSiblingIndex().ToString("D6") + "/";

    /// `click object`: the live object of that name is clicked as a player would (a button whose
    /// handler sits on a closed panel, as the map's 外域按钮 opens the closed 外域); or the object
    /// carrying a script of that type (a home's slot, a fish); `object#n` the n-th such.
    static string 点击(string[] 词)
    {
        GameObject 物体 = 找物体(词.Length < 2 ? "" : 词[1]);
        if (物体 == null) return "no live object " + 词.ElementAtOrDefault(1);
        try { UnityEngine.EventSystems.EventSystem.current.Click(物体, 键(词.Last())); }
        catch (Exception e) { return 报错(e); }
        return null;
    }

    /// `drag object x y` (`right`: with the right button): the live object of that name is dragged
    /// by that many pixels, as a player's drag.
    static string 拖动(string[] 词)
    {
        if (词.Length < 4 || !两数(词[2], 词[3], out float x, out float y)) return "expected drag object x y";
        GameObject 物体 = 找物体(词[1]);
        if (物体 == null) return "no live object " + 词[1];
        try { UnityEngine.EventSystems.EventSystem.current.Drag(物体, new Vector2(x, y), 键(词.Last())); }
        catch (Exception e) { return 报错(e); }
        return null;
    }

    /// Two numbers as typed (a point, a distance), read the same on every machine.
    static bool 两数(string 甲, string 乙, out float x, out float y)
    {
        var 文化 = System.Globalization.CultureInfo.InvariantCulture;
        y = 0f;
        return float.TryParse(甲, System.Globalization.NumberStyles.Float, 文化, out x)
            && float.TryParse(乙, System.Globalization.NumberStyles.Float, 文化, out y);
    }

    static UnityEngine.EventSystems.PointerEventData.InputButton 键(string 词) =>
        词 == "right" ? UnityEngine.EventSystems.PointerEventData.InputButton.Right : UnityEngine.EventSystems.PointerEventData.InputButton.Left;

    /// The live object of that name, or the one carrying a script of that name; `name#n` the n-th such.
    static GameObject 找物体(string 名)
    {
        int 序 = 0, 井 = 名.IndexOf('#');
        if (井 >= 0 && int.TryParse(名.Substring(井 + 1), out 序)) 名 = 名.Substring(0, 井);
        return UnityEngine.Object.FindObjectsOfType<GameObject>()
            .Where(g => g.name == 名 || g.GetComponents<Component>().Any(c => c.GetType().Name == 名)).Skip(序).FirstOrDefault();
    }

    /// `Type.Method args` or `Type@object.Method args`: the public method on the live component.
    static string 调用(string[] 词)
    {
        int 点 = 词[0].LastIndexOf('.');
        if (点 < 0) return "expected Type.Method";
        string 类型名 = 词[0].Substring(0, 点), 方法名 = 词[0].Substring(点 + 1), 物体名 = null;
        int 序 = 0, 艾 = 类型名.IndexOf('@'), 井 = 类型名.IndexOf('#');
        if (井 >= 0) { 序 = int.Parse(类型名.Substring(井 + 1)); 类型名 = 类型名.Substring(0, 井); }
        if (艾 >= 0) { 物体名 = 类型名.Substring(艾 + 1); 类型名 = 类型名.Substring(0, 艾); }
        Type 类型 = typeof(GamePlay).Assembly.GetTypes().FirstOrDefault(t => t.Name == 类型名 && typeof(Component).IsAssignableFrom(t));
        if (类型 == null) return "no script " + 类型名;
        Component 组件 = UnityEngine.Object.FindObjectsOfType<Component>()
            .Where(c => 类型.IsInstanceOfType(c) && (物体名 == null || c.name == 物体名)).Skip(序).FirstOrDefault();
        if (组件 == null) return "no live " + 类型名 + (物体名 == null ? "" : "@" + 物体名);
        string[] 参数 = 词.Skip(1).ToArray();
        MethodInfo 方法 = 类型.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == 方法名 && m.GetParameters().Length >= 参数.Length
                && m.GetParameters().Skip(参数.Length).All(p => p.IsOptional));
        if (方法 == null) return "no method " + 类型名 + "." + 方法名 + " taking " + 参数.Length + " argument(s)";
        ParameterInfo[] 形参 = 方法.GetParameters();
        var 实参 = new object[形参.Length];
        for (int i = 0; i < 形参.Length; i++)
        {
            Type pt = 形参[i].ParameterType;
            实参[i] = i >= 参数.Length ? 形参[i].DefaultValue
                : pt.IsEnum ? Enum.Parse(pt, 参数[i])
                : Convert.ChangeType(参数[i], pt, System.Globalization.CultureInfo.InvariantCulture);
        }
        try { 方法.Invoke(组件, 实参); }
        catch (TargetInvocationException e) { return 报错(e.InnerException); }
        return null;
    }

    /// What a script threw on a line: kept with the frame loop's exceptions, and its `?` text.
    static string 报错(Exception e)
    {
        Engine.Exceptions.Add(e);
        return e.GetType().Name + ": " + e.Message;
    }
}
