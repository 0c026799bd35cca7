using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Mirror;
using TMPro;
using UnityEngine;

/// <summary>
/// The start's commands: frames and input, what a UI control does, and what the screen shows.
/// </summary>
public static class Commands
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.quit; i++) Engine.Frame();
    }

    /// <summary>Runs one command line; returns what it prints.</summary>
    public static string Run(string line)
    {
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        switch (w[0])
        {
            case "frames": Frames(int.Parse(w[1])); return "";
            case "wait": Frames((int)Math.Round(float.Parse(w[1], Invariant) * 60f)); return "";
            case "press": Input.Press(Key(w[1]), true); Frames(1); return "";
            case "hold": Input.Press(Key(w[1]), false); return "";
            case "release": Input.Release(Key(w[1])); return "";
            case "axis": Input.SetAxis(string.Join(" ", w.Skip(1).Take(w.Length - 2)), float.Parse(w[^1], Invariant)); return "";
            case "call": Call(Component(w[1]), w[2], w.Skip(3).ToArray()); Frames(1); return "";
            case "type":
                GameObject field = GameObject.Find(w[1]) ?? throw new ArgumentException("no active object " + w[1]);
                field.GetComponent<TMP_InputField>().EndEdit(System.Text.RegularExpressions.Regex.Match(line, @"^\s*type\s+\S+ ?(.*)$").Groups[1].Value);
                Frames(1);
                return "";
            case "screen": return Screen();
            case "inspect": return Inspect(Component(w[1]));
            case "remote": return Remote(w, line);
            case "invite": Steamworks.SteamAPI.Invite(ulong.Parse(w[1])); return "";
            case "drop": NetworkClient.Disconnect(); Frames(1); return "";
            default: throw new ArgumentException("unknown command " + w[0]);
        }
    }

    static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

    static Type FindType(string name) =>
        new[] { typeof(MainMenu).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes())
            .FirstOrDefault(t => t.Name == name) ?? throw new ArgumentException("no type " + name);

    /// <summary>TYPE or TYPE:N, the Nth live component of that type in an active object.</summary>
    static Component Component(string spec)
    {
        string[] p = spec.Split(':');
        int n = p.Length > 1 ? int.Parse(p[1]) : 0;
        Component c = Engine.Find<Component>().Where(x => FindType(p[0]).IsInstanceOfType(x)).ElementAtOrDefault(n);
        return c ?? throw new ArgumentException("no live " + spec);
    }

    static void Call(object target, string method, string[] args)
    {
        // A method that a slider or toggle calls is reached by moving that control.
        if (Scenes.controls.TryGetValue((target, method), out Behaviour control))
        {
            if (control is UnityEngine.UI.Slider slider) slider.value = float.Parse(args[0], Invariant);
            else ((UnityEngine.UI.Toggle)control).isOn = bool.Parse(args[0]);
            return;
        }
        MethodInfo m = Method(target, method);
        if (m == null) throw new ArgumentException(target.GetType().Name + " has no method " + method);
        ParameterInfo[] ps = m.GetParameters();
        object[] values = ps.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        try { m.Invoke(target, values); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    /// <summary>The method of that name on the target's type or the nearest base type.</summary>
    static MethodInfo Method(object target, string method)
    {
        MethodInfo m = null;
        for (Type t = target.GetType(); t != null && m == null; t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.Name == method);
        return m;
    }

    static object Parse(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type == typeof(bool)) return bool.Parse(text);
        if (type == typeof(Vector3))
        {
            float[] f = text.Split(',').Select(x => float.Parse(x, Invariant)).ToArray();
            return new Vector3(f[0], f[1], f[2]);
        }
        if (type == typeof(GameObject)) return Target(text).gameObject;
        return Convert.ChangeType(text, type, Invariant);
    }

    static string Screen()
    {
        StringBuilder s = new StringBuilder();
        foreach (TMP_Text t in Engine.Find<TMP_Text>().Where(t => t.enabled && t.text != ""))
            s.AppendLine(t.gameObject.name + ": " + t.text);
        foreach (UnityEngine.UI.Image image in Engine.Find<UnityEngine.UI.Image>().Where(i => i.sprite != null))
            s.AppendLine(image.gameObject.name + ": [" + image.sprite.name + "]");
        foreach (UnityEngine.UI.Slider slider in Engine.Find<UnityEngine.UI.Slider>())
            s.AppendLine(slider.gameObject.name + ": " + slider.value.ToString(Invariant));
        foreach (UnityEngine.UI.Toggle toggle in Engine.Find<UnityEngine.UI.Toggle>())
            s.AppendLine(toggle.gameObject.name + ": " + (toggle.isOn ? "on" : "off"));
        s.AppendLine("panels: " + string.Join(", ", Scenes.panels.Where(p => p != null && p.activeInHierarchy).Select(p => p.name)));
        return s.ToString();
    }

    static string Inspect(Component c)
    {
        StringBuilder s = new StringBuilder(c.GetType().Name + " on " + c.gameObject.name + " at " + c.transform.position + "\n");
        for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                s.AppendLine("  " + f.Name + " = " + Show(f.GetValue(c)));
        return s.ToString();
    }

    static string Show(object v) =>
        v is UnityEngine.Object o ? (o == null ? "null" : o.name) :
        v is string str ? "\"" + str + "\"" :
        v is IEnumerable e ? "[" + string.Join(", ", e.Cast<object>().Select(Show)) + "]" :
        Convert.ToString(v, Invariant) ?? "null";

    // ---- other players ----

    static NetworkConnectionToClient Connection(string name) =>
        NetworkServer.connections.Values.FirstOrDefault(c => c.address == name) ?? throw new ArgumentException("no remote " + name);

    /// <summary>TYPE (a scene object), NAME:TYPE or me:TYPE (an object owned by that player).</summary>
    static Component Target(string spec)
    {
        string[] p = spec.Split(':');
        if (p.Length == 1) return Component(spec);
        NetworkConnectionToClient owner = p[0] == "me" ? NetworkClient.connection : Connection(p[0]);
        Type type = FindType(p[1]);
        return Engine.Find<NetworkIdentity>(true).Where(i => i.connectionToClient == owner)
            .SelectMany(i => i.GetComponentsInChildren<Component>()).Where(type.IsInstanceOfType)
            .OrderBy(c => c.gameObject.GetComponent<NetworkIdentity>() != null ? 0 : 1).FirstOrDefault()
            ?? throw new ArgumentException("no " + spec);
    }

    static string Remote(string[] w, string line)
    {
        switch (w[2])
        {
            case "join": NetworkServer.Connect(w[1]); return "";
            case "drop": NetworkServer.Disconnect(Connection(w[1])); return "";
            case "cmd":
                NetworkConnectionToClient conn = Connection(w[1]);
                NetworkBehaviour target = (NetworkBehaviour)Target(w[3]);
                string[] args = w.Skip(5).ToArray();
                // A last parameter that is a string takes the rest of the line, as type does.
                Type[] types = Method(target, w[4])?.GetParameters().Select(p => p.ParameterType)
                    .Where(t => t != typeof(NetworkConnectionToClient)).ToArray() ?? new Type[0];
                if (types.LastOrDefault() == typeof(string) && args.Length > types.Length)
                    args = args.Take(types.Length - 1).Append(System.Text.RegularExpressions.Regex.Match(line,
                        @"^\s*(?:\S+\s+){" + (4 + types.Length) + @"}(.*)$").Groups[1].Value).ToArray();
                int i = 0;
                NetworkServer.SendCommand(conn, target, w[4], t => i < args.Length ? Parse(args[i++], t) : null);
                return "";
            default: throw new ArgumentException("remote NAME join|cmd|drop");
        }
    }
}
