// The start: does the host's (Unity's) part and no more. It boots what the game's first scene holds, makes each
// scene's objects when the game loads it, runs frames at 60 a second and feeds the input that the commands give.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Runs a line-by-line command script against the engine: the first word of each line picks a
/// command, and any failure inside a command is written to output as an error line instead of
/// stopping the run.
/// </summary>
public class GameHost
{
    /// <summary>
    /// One frame's length in seconds; wait and hold divide a number of seconds by it to get a frame
    /// count, so 0.5 s becomes 30 frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    readonly TextWriter output;

    public GameHost(TextWriter output)
    {
        this.output = output;
    }

    public static int Main(string[] args)
    {
        // Commands come from the file named by the first argument, or from standard input when no
        // argument is given; the exit code is 0 because Execute writes its errors as output lines.
        var host = new GameHost(Console.Out);
        host.Boot();
        using (TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
            host.Run(input);
        return 0;
    }

    /// <summary>Boots the game's first scene.</summary>
    public void Boot()
    {
        // Every hook is set before LoadSceneNow, which loads the first of SceneBuilder.SceneNames.
        Engine.SceneBuilder = SceneBuilder.Build;
        Engine.PlaceholderMade = Prefabs.Complete;
        Engine.PlaceholderFilter = Prefabs.AllowPlaceholder;
        Photon.Pun.PhotonNetwork.PrefabPool = Prefabs.Networked;
        Engine.BuildScenes = SceneBuilder.SceneNames;
        Engine.LoadSceneNow(SceneBuilder.SceneNames[0]);
    }

    public void Run(TextReader input)
    {
        string line;
        // Reading stops at the end of input or as soon as Engine.Quit is set, and any lines left
        // after that are never executed.
        while ((line = input.ReadLine()) != null && !Engine.Quit)
            Execute(line);
    }

    public void Frames(int count)
    {
        // Each step advances the engine by a fixed FrameTime. A count of zero or less steps
        // nothing, and a quit during the loop ends it early.
        for (int i = 0; i < count && !Engine.Quit; i++)
            Engine.Step(FrameTime);
    }

    public void Execute(string line)
    {
        // A null separator splits on any whitespace. Blank lines and lines whose first word begins
        // with # are ignored. rest keeps the text after the command word with its inner spacing,
        // for type and call.
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        string rest = line.Trim().Substring(words[0].Length).Trim();
        try
        {
            switch (words[0])
            {
                // A missing or malformed argument throws here, and the catch below turns it into
                // an error line.
                case "frames": Frames(int.Parse(words[1])); break;
                case "wait": Frames(Seconds(words[1])); break;
                // The player index is the third word, or 0 when it is absent; one frame is stepped
                // so the game sees the press.
                case "press": Rewired.ReInput.HostPress(words[1], PlayerArg(words, 2)); Frames(1); break;
                case "hold":
                    // Holds the input for the given seconds and then steps that many frames, so
                    // "hold X 0.5" runs 30 frames.
                    Rewired.ReInput.HostHold(words[1], Float(words[2]), PlayerArg(words, 3));
                    Frames(Seconds(words[2]));
                    break;
                // Sets the axis value without stepping any frame.
                case "axis": Rewired.ReInput.HostSetAxis(words[1], Float(words[2]), PlayerArg(words, 3)); break;
                case "key":
                    // Key names are matched ignoring case. The key is down for one frame and up
                    // for the next, so two frames pass.
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    Input.HostSetKey(key, true);
                    Frames(1);
                    Input.HostSetKey(key, false);
                    Frames(1);
                    break;
                case "type": Input.HostAddInputString(rest); Frames(1); break;
                case "mouse": Input.HostSetMousePosition(new Vector3(Float(words[1]), Float(words[2]), 0)); Frames(1); break;
                case "click":
                    Input.HostSetMouseButton(0, true);
                    Frames(1);
                    Input.HostSetMouseButton(0, false);
                    Frames(1);
                    break;
                case "call": Call(rest); break;
                case "get": output.WriteLine(Format(Get(words[1]))); break;
                case "show": Show(); break;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e)
        {
            // Reflection wraps an exception thrown by an invoked method (through Call or Get) in a
            // TargetInvocationException, so the inner one is reported to name the real cause.
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            output.WriteLine("error: " + line + ": " + e.GetType().Name + ": " + e.Message);
        }
    }

    /// <summary>
    /// Rounds to the nearest whole frame, so 0.1 s gives 0.1 / (1/60) = 6 frames.
    /// </summary>
    static int Seconds(string s) => Mathf.RoundToInt(Float(s) / FrameTime);
    /// <summary>
    /// The invariant culture makes '.' the decimal point whatever the machine's locale.
    /// </summary>
    static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static int PlayerArg(string[] words, int i) => words.Length > i ? int.Parse(words[i]) : 0;

    /// <summary>Prints the active scene, the open views (and the title overlay) and the text of every active Text and TMP component.</summary>
    public void Show()
    {
        output.WriteLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Type viewType = FindType("View");
        if (viewType != null)
            foreach (Object view in Object.FindObjectsOfType(viewType))
                output.WriteLine("view: " + view.GetType().Name);
        if (Object.FindObjectOfType<SplashOverlay>() != null)
            output.WriteLine("overlay: SplashOverlay"); // the title, until its Play
        foreach (var text in Object.FindObjectsOfType<UnityEngine.UI.Text>())
            if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                output.WriteLine("text: " + text.name + ": " + text.text);
        foreach (var text in Object.FindObjectsOfType<TMPro.TMP_Text>())
            if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                output.WriteLine("text: " + text.name + ": " + text.text);
    }

    /// <summary>Calls a public method on the active instance of a type, as a button wired in a prefab would.</summary>
    public object Call(string spec)
    {
        // The spec has the form "Type.Method arg ..." or "Type[N].Method". The last dot splits the
        // type from the method, so the type part may contain dots.
        string[] words = spec.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        int dot = words[0].LastIndexOf('.');
        Type type = FindType(TypeName(words[0].Substring(0, dot), out int index)) ?? throw new ArgumentException("no type " + words[0]);
        string name = words[0].Substring(dot + 1);
        string[] args = words.Skip(1).ToArray();
        // Keeps public overloads whose required parameter count is at most the number of arguments
        // and whose total parameter count is at least that number, then takes the shortest. With
        // two arguments, M(a,b) wins over M(a,b,c=0).
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Length
                        && m.GetParameters().Length >= args.Length)
            .OrderBy(m => m.GetParameters().Length).FirstOrDefault()
            ?? throw new ArgumentException("no method " + words[0]);
        object target = method.IsStatic ? null : Instance(type, index);
        ParameterInfo[] parameters = method.GetParameters();
        // Any trailing parameters without a matching argument take their declared default values.
        object[] values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object result = method.Invoke(target, values);
        // An IEnumerator returned by a MonoBehaviour's method is started as a coroutine on that
        // behaviour, and then one frame is stepped.
        if (result is IEnumerator routine && target is MonoBehaviour behaviour)
            behaviour.StartCoroutine(routine);
        Frames(1);
        return result;
    }

    /// <summary>Reads a field or property of the active instance of a type (or a static), then members of that.</summary>
    public object Get(string spec)
    {
        // The spec has the form "Type[N].member.member". The first member is read statically or
        // from the Nth instance, and each later one from the previous value's runtime type. A null
        // value ends the chain, and a bare type name returns null.
        string[] parts = spec.Split('.');
        Type type = FindType(TypeName(parts[0], out int index)) ?? throw new ArgumentException("no type " + parts[0]);
        object value = null;
        for (int i = 1; i < parts.Length; i++)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            MemberInfo member = type.GetMember(parts[i], flags).FirstOrDefault()
                ?? throw new ArgumentException("no member " + parts[i] + " on " + type.Name);
            // A property counts as static by its getter, which may be non-public.
            bool isStatic = member is FieldInfo f ? f.IsStatic : member is PropertyInfo p && p.GetGetMethod(true).IsStatic;
            object target = isStatic ? null : (i == 1 ? Instance(type, index) : value);
            value = member is FieldInfo field ? field.GetValue(target) : ((PropertyInfo)member).GetValue(target);
            if (value == null)
                break;
            type = value.GetType();
        }
        return value;
    }

    /// <summary>`TYPE[N]` names the Nth active instance (from 0, in the order they were made), as when a list holds several.</summary>
    static string TypeName(string spec, out int index)
    {
        int bracket = spec.IndexOf('[');
        // "Ball[2]" gives the name "Ball" and index 2; a spec without a bracket gives index 0.
        index = bracket < 0 ? 0 : int.Parse(spec.Substring(bracket + 1).TrimEnd(']'));
        return bracket < 0 ? spec : spec.Substring(0, bracket);
    }

    static object Instance(Type type, int index = 0)
    {
        // Only UnityEngine.Object types are searched for. An index past the end gives null, which
        // is then thrown as an error.
        if (typeof(Object).IsAssignableFrom(type))
            return Object.FindObjectsOfType(type).ElementAtOrDefault(index) ?? throw new InvalidOperationException("no active " + type.Name);
        throw new InvalidOperationException(type.Name + " has no active instance");
    }

    static string Format(object value)
    {
        // Collections print recursively as "[a, b]". Strings are excluded because they enumerate
        // as characters, and null prints as "null".
        if (value is IEnumerable list && !(value is string))
            return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
        return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "null";
    }

    static object Convert(string text, Type type)
    {
        // Enums are parsed ignoring case. A Unity object argument is found by name among existing
        // objects, taking the first match, with "null" meaning null.
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (typeof(Object).IsAssignableFrom(type)) return text == "null" ? null : Object.FindObjectsOfType(type).FirstOrDefault(o => o.name == text);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    public static Type FindType(string name)
    {
        // The assembly holding ConsolePlayerPrefs is searched before Unity's, so a type there wins
        // over an engine type with the same short name; either the short name or the full name
        // matches.
        foreach (var assembly in new[] { typeof(ConsolePlayerPrefs).Assembly, typeof(GameObject).Assembly })
        {
            Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
            if (type != null)
                return type;
        }
        return null;
    }
}
