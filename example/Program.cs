/*
 * Drives the game from text commands read on standard input. Main builds the scenes through
 * Scenes.Start, then hands each line to Run, which splits it into words and switches on the first
 * word. Commands feed simulated input (keys, axes, mouse), advance the engine, change state (scene
 * loads, preferences, Photon state), invoke a component method by reflection through Call and
 * Convert, or print state through Show, Status and Format. An exception from a command is printed
 * as an "error:" line and the loop goes on, so one bad command does not end the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// The start: does the engine host's part. Loads Splash, then reads the player's input and
/// requests from standard input, one command a line, running at 60 frames a second.
/// </summary>
public static class Program
{
    /// <summary>
    /// Instance methods of any visibility, so Call can reach private handlers such as Start or
    /// OnCollisionEnter by name.
    /// </summary>
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static void Main()
    {
        Scenes.Start();
        string line;
        // ReadLine returns null at the end of input, which ends the loop and the program.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                // Exceptions thrown inside a method invoked by reflection in Call arrive wrapped
                // in TargetInvocationException; printing the inner message shows the game's own
                // error. OutOfMemoryException is left out of the filter, so it still ends the
                // program.
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
    }

    /// <summary>
    /// Runs one command; a name with spaces may be written in double quotes.
    /// </summary>
    public static void Run(string line)
    {
        // Each match is either a quoted run (group 1, quotes dropped) or a run of non-space
        // characters: `call "Play Buttons" SetActive true` gives call, Play Buttons, SetActive,
        // true.
        var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
        // A blank or whitespace-only line does nothing.
        if (words.Length == 0) return;
        // A missing argument throws IndexOutOfRangeException below, which Main reports as an
        // error.
        string[] args = words.Skip(1).ToArray();
        switch (words[0])
        {
            case "wait":
                // InvariantCulture makes "0.5" parse with a dot whatever the machine's locale.
                Engine.Run(float.Parse(args[0], CultureInfo.InvariantCulture));
                break;
            case "key":
                // Combinations use '+' and names ignore case: `key leftshift+W` gives LeftShift
                // and W. An unknown name throws from Enum.Parse before any key changes.
                var keys = args[0].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
                // `key NAME down` holds it across later commands until `key NAME up`.
                if (args.Length > 1 && (args[1] == "down" || args[1] == "up"))
                {
                    foreach (var k in keys) Input.SetKey(k, args[1] == "down");
                    break;
                }
                // A tap: every key down for one frame, then the last key up for a frame while the
                // others stay held, then the rest up. For `key LeftControl+Z`, frame one has both
                // down and frame two only LeftControl.
                foreach (var k in keys) Input.SetKey(k, true);
                Engine.Frame();
                Input.SetKey(keys.Last(), false);
                Engine.Frame();
                // No frame follows this release; it shows on the next command that advances the
                // engine.
                foreach (var k in keys) Input.SetKey(k, false);
                break;
            case "axis":
                Input.SetAxis(args[0], float.Parse(args[1], CultureInfo.InvariantCulture));
                break;
            case "mouse":
                Input.mousePosition = new Vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), 0);
                // The optional third word presses the button when it is "1" and releases it for
                // anything else.
                if (args.Length > 2) Input.SetMouseButton(args[2] == "1");
                break;
            case "call":
                // The object, the method name, then the method's arguments as strings.
                Call(Find(args[0]), args[1], args.Skip(2).ToArray());
                break;
            case "load":
                Scenes.Load(args[0]);
                break;
            case "pref":
                // Whole numbers are stored as ints and anything else as a string, so "3" is an int
                // and "3.5" a string.
                if (int.TryParse(args[1], out int number)) PlayerPrefs.SetInt(args[0], number); else PlayerPrefs.SetString(args[0], args[1]);
                break;
            case "photon":
                // "off" passes false, false; "room" passes true, true; any other word passes true,
                // false.
                PhotonNetwork.SetState(args[0] != "off", args[0] == "room");
                break;
            case "show":
                // Show's text already ends in a line break, hence Write.
                Console.Write(Show(Find(args[0])));
                break;
            case "status":
                Console.Write(Status());
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    /// <summary>
    /// Takes the first match, and throws instead of returning null, so callers never see a missing
    /// object.
    /// </summary>
    static GameObject Find(string name) =>
        SearchUtility.FindAllObjectsByName(name, false).FirstOrDefault() ?? throw new ArgumentException("no object named " + name);

    /// <summary>
    /// Invokes a method of a component on the object, as a UI click or a message would.
    /// </summary>
    static void Call(GameObject target, string method, string[] args)
    {
        // Components are tried in order and the first with a method of that name and argument
        // count wins; overloads with the same count are told apart only by GetMethods order.
        foreach (var component in target.GetComponents<Component>())
        {
            var m = component.GetType().GetMethods(Members).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) continue;
            // Each string argument is converted to its parameter's type; the target is passed
            // along for the Collision case.
            var values = m.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType, target)).ToArray();
            var result = m.Invoke(component, values);
            // Calling a method that returns IEnumerator only creates the iterator, so it is
            // started as a coroutine on its component, as Unity would; on a component that is not
            // a MonoBehaviour it never runs.
            if (result is IEnumerator routine && component is MonoBehaviour script) script.StartCoroutine(routine);
            return;
        }
        // Reached only when no component had a matching method.
        throw new ArgumentException($"{target.name} has no method {method} taking {args.Length} argument(s)");
    }

    /// <summary>
    /// Checks run in order: an object by name, an enum ignoring case, a Vector3 written "x,y,z"
    /// such as "1,0,2.5", a Collision, and otherwise ChangeType, which turns "true" into a bool or
    /// "3" into an int.
    /// </summary>
    static object Convert(string value, Type type, GameObject target)
    {
        if (type == typeof(GameObject)) return Find(value);
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (type == typeof(Vector3))
        {
            var xyz = value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // Fewer than three numbers throws; extra numbers are ignored.
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        // A collision with the named object, at the speed the target moves.
        if (type == typeof(Collision))
        {
            var other = Find(value);
            var body = target.GetComponent<Rigidbody>();
            // Unity's bool conversion makes a missing Rigidbody false, giving zero velocity; the
            // contact point is the other object's position.
            return new Collision(other, body ? body.velocity : Vector3.zero, other.transform.position);
        }
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The object's active state and its components' public values, one a line.
    /// </summary>
    public static string Show(GameObject go)
    {
        var text = new System.Text.StringBuilder();
        // activeInHierarchy is false when any parent is inactive, even if the object itself is
        // active.
        text.AppendLine($"{go.name}: {(go.activeInHierarchy ? "active" : "inactive")}");
        // Enumerating a Transform yields only its direct children.
        var children = string.Join(", ", go.transform.Cast<Transform>().Select(c => c.name));
        text.AppendLine($"  position = {go.transform.position}, rotation = {go.transform.eulerAngles}, children = [{children}]");
        // Transform is skipped because its position and rotation are already on the line above.
        foreach (var c in go.GetComponents<Component>().Where(c => !(c is Transform)))
        {
            var type = c.GetType();
            foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public))
            {
                // Members declared in the engine's own assembly are skipped when a base type
                // declares them (name, tag, transform and the like), except enabled; members the
                // component's own type declares are kept.
                bool engine = member.DeclaringType.Assembly == typeof(Component).Assembly;
                // Reading these would give the component its own copy of the shared asset.
                if (engine && (member.DeclaringType != type && member.Name != "enabled" || member is PropertyInfo && (member.Name == "material" || member.Name == "mesh"))) continue;
                object value;
                // Fields are read directly; properties only when readable and not indexed;
                // methods, events and nested types are skipped.
                if (member is FieldInfo f) value = f.GetValue(c);
                else if (member is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.CanRead) value = p.GetValue(c);
                else continue;
                // nested is true here, so a struct or class value is expanded one level into its
                // public fields.
                text.AppendLine($"  {type.Name}.{member.Name} = {Format(value, true)}");
            }
        }
        return text.ToString();
    }

    /// <summary>
    /// The engine's values that no object holds, Photon's state and the saved preferences, one a line.
    /// </summary>
    static string Status()
    {
        var text = new System.Text.StringBuilder();
        // Every public static property of these types is read and printed.
        foreach (var type in new[] { typeof(Application), typeof(Screen), typeof(AudioListener), typeof(Time), typeof(QualitySettings), typeof(Physics), typeof(PhotonNetwork) })
            foreach (var p in type.GetProperties(BindingFlags.Static | BindingFlags.Public))
                text.AppendLine($"{type.Name}.{p.Name} = {Format(p.GetValue(null), false)}");
        text.AppendLine($"PlayerPrefs: {PlayerPrefs.All.Count} saved");
        foreach (var pref in PlayerPrefs.All) text.AppendLine($"  {pref.Key} = {Format(pref.Value, false)}");
        return text.ToString();
    }

    /// <summary>
    /// Case order matters: Mesh and Material come before the general Object case, and string before
    /// IEnumerable, since a string is also a sequence of chars. The `when` guards use Unity's bool
    /// conversion, so a destroyed mesh or material falls through to the Object case and prints
    /// "null".
    /// </summary>
    static string Format(object value, bool nested)
    {
        switch (value)
        {
            case null: return "null";
            case Mesh mesh when mesh: return mesh.name + " " + Format(mesh.vertices, false);
            case Material material when material: return material.name + " {" + string.Join(", ", material.Properties.Select(p => p.Key + "=" + Format(p.Value, false))) + "}";
            // A game item prints as its base item's name with quality and level, not its fields.
            case InvGameItem item: return $"{item.baseItem.name} ({item.quality}, level {item.itemLevel})";
            case UnityEngine.Object o: return o ? o.name : "null";
            case string s: return s;
            // Up to three decimals, trailing zeros dropped: 1.23456f gives "1.235" and 2f gives
            // "2".
            case float f: return f.ToString("0.###", CultureInfo.InvariantCulture);
            // Elements are formatted with nested false, so a list of structs shows type names, not
            // fields.
            case IEnumerable items: return "[" + string.Join(", ", items.Cast<object>().Select(i => Format(i, false))) + "]";
        }
        var type = value.GetType();
        // Values from the UnityEngine namespace, such as Vector3 or Color, use their own ToString.
        if (type.IsPrimitive || type.IsEnum || type.Namespace == "UnityEngine") return value.ToString();
        if (!nested) return type.Name;
        // Recursion stops here: fields are formatted with nested false, so only one level is
        // expanded.
        return "{" + string.Join(", ", type.GetFields().Select(f => f.Name + "=" + Format(f.GetValue(value), false))) + "}";
    }
}
