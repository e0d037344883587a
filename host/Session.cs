/*
 * Runs one session of the host: it keeps a table of scene objects by name, maps each typed line's
 * first word to a handler, and reaches into components by reflection for call, set and show. The
 * constructor resets the engine host, sends its output here and installs a scene builder that
 * rebuilds the room whenever that scene loads, then builds and steps one frame. Every line passes
 * through Run, which trims, echoes, splits and dispatches it, turning any exception into an
 * "Error:" line so the following lines still run. TryParse reads a word as whatever type a
 * parameter or field needs, and Format prints values back in the same invariant style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace Host
{
    /// <summary>
    /// One run of the program: the scene, built as a scene file would hold it, and the typed lines
    /// that play the player's and the devices' part.
    /// </summary>
    public sealed class Session
    {
        /// <summary>
        /// Parsing and printing both use the invariant culture, so "0.5" always reads and prints
        /// with a dot whatever the machine's locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// The line commands by first word; other files add theirs here.
        /// </summary>
        public static readonly Dictionary<string, Action<Session, string[]>> Commands =
            new Dictionary<string, Action<Session, string[]>>
            {
                ["select"] = (s, a) => s.Interact(a, EngineHost.SelectEnter),
                ["deselect"] = (s, a) => s.Interact(a, EngineHost.SelectExit),
                ["activate"] = (s, a) => s.Interact(a, EngineHost.Activate),
                ["deactivate"] = (s, a) => s.Interact(a, EngineHost.Deactivate),
                ["hover"] = (s, a) => s.Interact(a, EngineHost.HoverEnter),
                ["unhover"] = (s, a) => s.Interact(a, EngineHost.HoverExit),
                ["place"] = (s, a) => s.Place(a),
                ["enter"] = (s, a) => s.Enter(a),
                ["move"] = (s, a) => s.Move(a),
                ["hand"] = (s, a) => s.Hand(a),
                ["wait"] = (s, a) => EngineHost.Step(ParseFloat(Arg(a, 0, "seconds"))),
                ["step"] = (s, a) => { for (int i = a.Length > 0 ? int.Parse(a[0], Inv) : 1; i > 0; i--) EngineHost.Frame(); },
                ["call"] = (s, a) => s.Call(a),
                ["set"] = (s, a) => s.Set(a),
                ["show"] = (s, a) => s.Show(a),
                ["map"] = ManualMapping.Map,
            };

        /// <summary>
        /// The engine parts' values that show prints.
        /// </summary>
        static readonly string[] EngineState = { "text", "isPlaying", "interactionLayers", "isSelected", "linearVelocity" };

        /// <summary>
        /// Holds every object made through Add, keyed by its unique name; each build clears it, and
        /// Find falls back to a scene search for names not in it.
        /// </summary>
        readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

        public TextWriter Output { get; }

        public Session(TextWriter output)
        {
            Output = output;
            // The engine host is reset with the room's name before any hook is set or anything is
            // built.
            EngineHost.Reset(SceneName);
            EngineHost.Output = text => Output.WriteLine(text);
            // A load of the room scene (e.g. by the scene fader) builds it again; other scenes are empty.
            EngineHost.SceneBuilder = scene =>
            {
                // With another scene's name the table stays empty, so that scene's objects are
                // found only by Find's scene search.
                objects.Clear();
                if (scene == SceneName) Build();
            };
            Build();
            // One frame is stepped before the first typed line runs.
            EngineHost.Frame();
        }

        /// <summary>
        /// The name of the scene the host builds.
        /// </summary>
        public const string SceneName = "Room";

        void Build()
        {
            // The table must be empty first, since Add rejects a name it already holds.
            objects.Clear();
            // As a scene load: every reference is wired first, then the objects wake.
            EngineHost.BuildScene(() =>
            {
                RoomScene.Build(this);
                // Further scene builders are called here, one line each.
                ElleRelScene.Build(this);
            });
        }

        /// <summary>
        /// Creates a scene object. Names are unique within the scene.
        /// </summary>
        public GameObject Add(string name, Vector3 position, GameObject parent = null)
        {
            var go = new GameObject(name);
            // worldPositionStays is false and the next line sets the world position, so the given
            // position is in world space whatever the parent.
            if (parent) go.transform.SetParent(parent.transform, false);
            go.transform.position = position;
            // Dictionary.Add throws ArgumentException for a repeated name; by then the GameObject
            // has already been created.
            objects.Add(name, go);
            return go;
        }

        /// <summary>
        /// The table wins; otherwise the first transform of that name the search yields is used, or
        /// null if none matches.
        /// </summary>
        public GameObject Find(string name)
        {
            // Objects the program makes at run time (e.g. debug drawings) are found by name too.
            return objects.TryGetValue(name, out var go) ? go : UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == name)?.gameObject;
        }

        public void RunAll(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null) Run(line);
        }

        public void Run(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without an echo.
            if (line.Length == 0 || line.StartsWith("#")) return;
            Output.WriteLine("> " + line);
            // A trimmed non-empty line always yields at least one word, even a bare pair of quotes
            // which gives one empty word, so words[0] exists.
            var words = Split(line);
            try
            {
                if (!Commands.TryGetValue(words[0], out var command))
                    throw new ArgumentException("unknown line: " + words[0]);
                // The handler gets only the words after the command: "place Item1 Sock1" passes
                // ["Item1", "Sock1"].
                command(this, words.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                // Any exception ends only this line; reflection's invocation wrappers are peeled
                // off first so the message is the invoked method's own.
                Output.WriteLine("Error: " + e.Message);
            }
        }

        // ---- input lines: they act within the current frame; wait and step move time on ----

        void Interact(string[] a, Func<XRBaseInteractor, XRBaseInteractable, bool> xrEvent)
        {
            // An inactive or disabled interactable takes no input.
            if (!xrEvent(null, Need<XRBaseInteractable>(Arg(a, 0, "object"))))
                Output.WriteLine("Ignored: " + a[0] + " takes no input");
        }

        /// <summary>
        /// The item's first interactable and the socket's first interactor are looked up before
        /// SelectEnter; a false result prints an Ignored line naming both.
        /// </summary>
        void Place(string[] a)
        {
            var item = Need<XRBaseInteractable>(Arg(a, 0, "item"));
            var socket = Need<XRBaseInteractor>(Arg(a, 1, "socket"));
            if (!EngineHost.SelectEnter(socket, item))
                Output.WriteLine("Ignored: " + a[1] + " does not take " + a[0]);
        }

        /// <summary>
        /// With no words at all, the Player's collider is looked up first and then the missing
        /// trigger name is reported.
        /// </summary>
        void Enter(string[] a)
        {
            // The Player walks in, unless another object is named; the message comes at the next physics step.
            var other = Need<Collider>(a.Length > 1 ? a[1] : "Player");
            EngineHost.TriggerEnter(Get(Arg(a, 0, "trigger object")), other);
        }

        void Move(string[] a)
        {
            // "move Ball 10.5 2 0" puts the Ball at (10.5, 2, 0) in world space; any count other
            // than three numbers after the name is an error.
            Get(Arg(a, 0, "object")).transform.position = ParseVector(a.Skip(1));
        }

        void Hand(string[] a)
        {
            string side = Arg(a, 0, "left|right");
            if (side != "left" && side != "right") throw new ArgumentException("hand left|right x y z [grab 0..1]");
            // Grab is read only when both "grab" and its value follow the position: "hand left 9.8
            // 1 -0.5 grab 0.7" gives 0.7, "hand left 9.8 1 -0.5" gives 0.
            float grab = a.Length > 5 && a[4] == "grab" ? ParseFloat(a[5]) : 0f;
            // Take(3) passes at most three position words, so a shorter line fails in ParseVector
            // and extra words are ignored; the rotation is always identity.
            EngineHost.SetHandDevice(side == "left", ParseVector(a.Skip(1).Take(3)), Quaternion.identity, grab);
        }

        // ---- call, set, show ----

        void Call(string[] a)
        {
            string target = Arg(a, 0, "<Type or object>.<Method>");
            int dot = target.LastIndexOf('.');
            // The split is at the last dot, so "N.T.M" calls M on the object or type named "N.T";
            // a target without a dot, or starting with one, is refused.
            if (dot <= 0) throw new ArgumentException("call <Type or object>.<Method> args...");
            string owner = target.Substring(0, dot), name = target.Substring(dot + 1);
            var args = a.Skip(1).ToArray();

            // Among overloads taking the same arguments the one with the fewest out values comes first.
            foreach (var (instance, method) in Methods(owner, name).OrderBy(m => m.Item2.GetParameters().Count(p => p.IsOut)))
            {
                var ps = method.GetParameters();
                var inputs = ps.Where(p => !p.IsOut).ToArray();
                // An overload is tried only if the word count lies between its required and its
                // total non-out parameters; out parameters take no word.
                if (args.Length > inputs.Length || args.Length < inputs.Count(p => !p.IsOptional)) continue;
                var values = new object[ps.Length];
                int next = 0;
                bool parsed = true;
                for (int i = 0; i < ps.Length && parsed; i++)
                {
                    if (ps[i].IsOut) continue;
                    // Words fill the non-out parameters in order, a ref parameter being read as
                    // its element type; missing optional ones take their defaults.
                    if (next < args.Length) parsed = TryParse(args[next++], ElementType(ps[i].ParameterType), out values[i]);
                    else values[i] = ps[i].DefaultValue;
                }
                // A word that fails to parse passes over this candidate: with overloads taking a
                // float and a GameObject, "Door" fails as a float and is taken by the GameObject
                // one.
                if (!parsed) continue;

                // Invoke writes out and ref results back into the values array, which the loop
                // below prints as name = value after any return value.
                object result = method.Invoke(instance, values);
                var parts = new List<string>();
                if (method.ReturnType != typeof(void)) parts.Add(Format(result));
                for (int i = 0; i < ps.Length; i++)
                    if (ps[i].ParameterType.IsByRef) parts.Add(ps[i].Name + " = " + Format(values[i]));
                // A void method without ref or out parameters prints nothing; the first candidate
                // whose words all parse is the only one invoked.
                if (parts.Count > 0) Output.WriteLine(target + " -> " + string.Join(", ", parts));
                return;
            }
            // Reached when no candidate had a fitting word count or parsed every word.
            throw new ArgumentException("no public method " + target + " taking " + string.Join(" ", args));
        }

        IEnumerable<(object, MethodInfo)> Methods(string owner, string name)
        {
            // An object name is tried before a type name, so a type is reachable only when no
            // object bears its name.
            var go = Find(owner);
            if (go)
            {
                // The object's components come first and the GameObject itself last, so "call
                // Door.SetActive false" reaches GameObject.SetActive; only public instance methods
                // count.
                foreach (var target in Targets(go))
                    foreach (var m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                        if (m.Name == name) yield return (target, m);
                // A matching object ends the search even when none of its targets has the method,
                // which leads to Call's "no public method" error.
                yield break;
            }
            // Types come only from the assembly holding TaskManager, matched by full or short name
            // with the first match kept; only public static methods are offered.
            var type = typeof(TaskManager).Assembly.GetTypes().FirstOrDefault(t => t.FullName == owner || t.Name == owner);
            // Being inside an iterator, this throws only once Call starts enumerating, still
            // within Run's error handling.
            if (type == null) throw new ArgumentException("no object or type named " + owner);
            foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                if (m.Name == name) yield return (null, m);
        }

        void Set(string[] a)
        {
            // The Inspector's part: sets a field (public or serialized) of a component.
            string target = Arg(a, 0, "<object>.<field>");
            int dot = target.LastIndexOf('.');
            if (dot <= 0) throw new ArgumentException("set <object>.<field> value");
            // "set A.b.c 1" reads object A, follows field b of a component, and sets that value's
            // field c to 1.
            string name = target.Substring(dot + 1);
            // A field of a nested serialized class is named by its path: <object>.<field>.<field>.
            var path = target.Substring(0, dot).Split('.');
            // Components are tried in their order on the object; the first one where the whole
            // path leads to a field of that name is the only one changed.
            foreach (var component in Get(path[0]).GetComponents<Component>())
            {
                object owner = component;
                foreach (var step in path.Skip(1))
                    owner = owner == null ? null : Fields(owner.GetType()).FirstOrDefault(f => f.Name == step)?.GetValue(owner);
                // A missing step or a null value along the path leaves owner null, and that
                // component is skipped.
                var field = owner == null ? null : Fields(owner.GetType()).FirstOrDefault(f => f.Name == name);
                if (field == null) continue;
                // A value that will not parse is an error at once rather than a reason to try the
                // next component.
                if (!TryParse(Arg(a, 1, "value"), field.FieldType, out var value))
                    throw new ArgumentException("not a " + field.FieldType.Name + ": " + a[1]);
                field.SetValue(owner, value);
                return;
            }
            throw new ArgumentException("no field " + target);
        }

        void Show(string[] a)
        {
            var go = Get(Arg(a, 0, "object"));
            Output.WriteLine(go.name + ": " + (go.activeInHierarchy ? "active" : "inactive") +
                ", position " + Format(go.transform.position));
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is Transform) continue;
                var type = component.GetType();
                var parts = new List<string>();
                // Only a bool property named enabled counts, so Behaviours show enabled or
                // disabled and other components show neither.
                var enabled = type.GetProperty("enabled", typeof(bool));
                if (enabled != null) parts.Add((bool)enabled.GetValue(component) ? "enabled" : "disabled");
                // The program's own classes show their whole state; engine parts a few telling values.
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "enabled" };
                // Only fields declared in the program's own assembly with a Shown type are
                // printed, so references to other objects are left out; the case-insensitive set
                // keeps one entry per name, so such a field named Text would hide the engine's
                // text property below.
                foreach (var f in Fields(type))
                    if (f.DeclaringType.Assembly == typeof(TaskManager).Assembly && Shown(f.FieldType) && seen.Add(f.Name))
                        parts.Add(f.Name + "=" + Format(f.GetValue(component), true));
                foreach (var name in EngineState)
                {
                    var p = type.GetProperty(name);
                    // These properties are looked up by name on every component, so a text
                    // component shows its text in quotes.
                    if (p != null && seen.Add(name)) parts.Add(name + "=" + Format(p.GetValue(component), true));
                }
                Output.WriteLine("  " + type.Name + ": " + string.Join(", ", parts));
            }
        }

        // ---- helpers ----

        GameObject Get(string name)
        {
            var go = Find(name);
            // The engine's null test is used, so a destroyed object also counts as missing.
            if (!go) throw new ArgumentException("no object named " + name);
            return go;
        }

        T Need<T>(string name) where T : Component
        {
            // Only the first component of T is used; a later one of the same type is reachable
            // through TryParse's name#n form.
            var c = Get(name).GetComponents<T>().FirstOrDefault();
            if (!c) throw new ArgumentException(name + " has no " + typeof(T).Name);
            return c;
        }

        static IEnumerable<object> Targets(GameObject go)
        {
            return go.GetComponents<Component>().Cast<object>().Append(go);
        }

        /// <summary>
        /// The type and its bases below the engine's own component classes.
        /// </summary>
        static IEnumerable<Type> Chain(Type type)
        {
            // For a MonoBehaviour subclass this yields only the program's own class levels; for a
            // plain class it stops before object.
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) &&
                 t != typeof(Component) && t != typeof(UnityEngine.Object) && t != typeof(object); t = t.BaseType)
                yield return t;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // DeclaredOnly per level picks up each level's private fields exactly once; names
            // containing '<', the storage behind auto-properties, are dropped.
            return Chain(type).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.Instance | BindingFlags.DeclaredOnly)).Where(f => !f.Name.Contains('<'));
        }

        static bool Shown(Type t)
        {
            // A value type counts only with an int value member, as LayerMask has; other structs
            // such as Quaternion are not shown as fields.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector3) ||
                (t.IsValueType && ValueMember(t) != null);
        }

        /// <summary>
        /// A mask-like struct shows its int value.
        /// </summary>
        static MemberInfo ValueMember(Type t)
        {
            // The int property named value wins; otherwise a public field named value of any type
            // is used.
            return (MemberInfo)t.GetProperty("value", typeof(int)) ?? t.GetField("value");
        }

        static string Format(object v, bool quote = false)
        {
            switch (v)
            {
                case null: return "null";
                // Strings are matched before the IEnumerable case, which would otherwise print
                // them as a list of characters.
                case string s: return quote ? "\"" + s + "\"" : s;
                case bool b: return b ? "true" : "false";
                // "0.###" keeps at most three decimals and drops trailing zeros: 1.23456 prints as
                // 1.235, 2.0 as 2.
                case float f: return f.ToString("0.###", Inv);
                case double d: return d.ToString("0.###", Inv);
                case Vector3 p: return "(" + Format(p.x) + ", " + Format(p.y) + ", " + Format(p.z) + ")";
                case Quaternion q: return "(" + Format(q.x) + ", " + Format(q.y) + ", " + Format(q.z) + ", " + Format(q.w) + ")";
                // A destroyed engine object prints null and a named one its name; a live one with
                // an empty name falls through to the cases below.
                case UnityEngine.Object o when !o || o.name.Length > 0: return o ? o.name : "null";
                case IFormattable x when v.GetType().IsPrimitive || v is Enum: return x.ToString(null, Inv);
                // Lists and arrays print their items in brackets, quoting strings when the caller
                // asked.
                case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(x => Format(x, quote))) + "]";
                // A plain class of the program (e.g. a hand's status) or a nameless asset of it shows its
                // public values, an array by its length.
                case object o when o.GetType().IsClass && o.GetType().Assembly == typeof(TaskManager).Assembly:
                    // Only public fields of a shown type, an array or an engine object are
                    // printed, arrays as their item count, e.g. "3 items".
                    return "{" + string.Join(", ", o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                        .Where(f => Shown(f.FieldType) || f.FieldType.IsArray || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                        .Select(f => f.Name + "=" + (f.GetValue(o) is Array a ? a.Length + " items" : Format(f.GetValue(o), true)))) + "}";
            }
            // Any other value prints through its value member when it has one, else through
            // ToString.
            var member = ValueMember(v.GetType());
            if (member is PropertyInfo pi) return Format(pi.GetValue(v));
            if (member is FieldInfo fi) return Format(fi.GetValue(v));
            return v.ToString();
        }

        static Type ElementType(Type t)
        {
            // ref and out parameters report a by-ref type; this gives the type a word is parsed
            // as.
            return t.IsByRef ? t.GetElementType() : t;
        }

        /// <summary>
        /// Reads an argument as the parameter's type: numbers, bools, enum names, strings, objects
        /// by name, Vector3 as x,y,z and Quaternion as x,y,z,w.
        /// </summary>
        bool TryParse(string text, Type t, out object value)
        {
            value = null;
            try
            {
                // "null" is accepted for reference and nullable types and leaves value null; for a
                // plain struct it goes on to be parsed and fails.
                if (text == "null" && (!t.IsValueType || Nullable.GetUnderlyingType(t) != null)) return true;
                t = Nullable.GetUnderlyingType(t) ?? t;
                // Enum names match ignoring case, "3.5" for an int fails as a FormatException, and
                // a Vector3 must be one word such as "1,2,3" because spaces split words.
                if (t == typeof(string)) value = text;
                else if (t == typeof(bool)) value = bool.Parse(text);
                else if (t.IsEnum) value = Enum.Parse(t, text, true);
                else if (t.IsPrimitive) value = Convert.ChangeType(text, t, Inv);
                else if (t == typeof(Vector3)) value = ParseVector(text.Split(','));
                else if (t == typeof(Quaternion))
                {
                    // Exactly four comma-separated numbers make a Quaternion, "0,0,0,1" being the
                    // identity; other counts give false.
                    var q = text.Split(',').Select(ParseFloat).ToArray();
                    if (q.Length != 4) return false;
                    value = new Quaternion(q[0], q[1], q[2], q[3]);
                }
                else if (t == typeof(Vector2))
                {
                    var v = text.Split(',').Select(ParseFloat).ToArray();
                    if (v.Length != 2) return false;
                    value = new Vector2(v[0], v[1]);
                }
                else if (t == typeof(GameObject)) value = Get(text);
                // A data asset (a grasp DB, a recording) or raw bytes: read from the file named.
                else if (t == typeof(byte[])) value = File.ReadAllBytes(text);
                else if (typeof(ScriptableObject).IsAssignableFrom(t) && t.GetField("m_content")?.FieldType == typeof(byte[]))
                {
                    // The named file is read in full into m_content of a new instance; a missing
                    // file raises an IO error that is not caught here and ends the line with an
                    // error.
                    value = ScriptableObject.CreateInstance(t);
                    t.GetField("m_content").SetValue(value, File.ReadAllBytes(text));
                }
                else if (typeof(Component).IsAssignableFrom(t))
                {
                    // name#n: the object's n-th component of that type (from 0), e.g. a second articulation.
                    int hash = text.LastIndexOf('#');
                    // "Ball#1" gives index 1, the Ball's second VG_Articulation, the hinge added
                    // after its floating one; a '#' at position 0 is kept as part of the name and
                    // index 0 is used.
                    int index = hash > 0 ? int.Parse(text.Substring(hash + 1), Inv) : 0;
                    value = Get(hash > 0 ? text.Substring(0, hash) : text).GetComponents<Component>()
                        .Where(t.IsInstanceOfType).Skip(index).FirstOrDefault();
                    // A missing object or too high an index gives false, so set reports the wrong
                    // type and call tries the next candidate.
                    if (value == null) return false;
                }
                // Another asset (a profile): loaded from Resources by its path.
                else if (typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    // Resources.Load returns null for an unknown path, and null fails the type
                    // check below.
                    value = Resources.Load(text);
                    if (!t.IsInstanceOfType(value)) return false;
                }
                // A serializable settings class (a sensor setup, affordances): field=value;field=value.
                else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && text.Contains('='))
                {
                    // "a=1;b=true" fills each named public field through TryParse; a pair without
                    // '=', an unknown field or an unparsable value gives false, and no value may
                    // contain ';'.
                    value = Activator.CreateInstance(t);
                    foreach (var pair in text.Split(';'))
                    {
                        int eq = pair.IndexOf('=');
                        var field = eq > 0 ? t.GetField(pair.Substring(0, eq)) : null;
                        if (field == null || !TryParse(pair.Substring(eq + 1), field.FieldType, out var fieldValue)) return false;
                        field.SetValue(value, fieldValue);
                    }
                }
                else return false;
                // Only the three caught exception kinds turn into false; any other propagates to
                // Run.
                return true;
            }
            catch (FormatException) { return false; }
            catch (ArgumentException) { return false; }
            catch (OverflowException) { return false; }
        }

        static Vector3 ParseVector(IEnumerable<string> parts)
        {
            var v = parts.Select(ParseFloat).ToArray();
            // The words come from the line for move and hand, or from a comma split for a Vector3
            // argument.
            if (v.Length != 3) throw new ArgumentException("a position is x y z");
            return new Vector3(v[0], v[1], v[2]);
        }

        static float ParseFloat(string s)
        {
            // NumberStyles.Float allows a sign, a decimal point and an exponent such as 1e-3, but
            // no thousands separators.
            return float.Parse(s, NumberStyles.Float, Inv);
        }

        static string Arg(string[] a, int i, string what)
        {
            // A missing argument is reported by what was expected, e.g. "missing object".
            if (i >= a.Length) throw new ArgumentException("missing " + what);
            return a[i];
        }

        /// <summary>
        /// Words split on spaces; "double quotes" keep a string with spaces together.
        /// </summary>
        static string[] Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                // A quote toggles quoting and is dropped, but still marks a word as present, so a
                // bare pair of quotes yields an empty word and a"b c"d yields ab cd.
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    // A run of whitespace outside quotes ends at most one word, since any is reset
                    // after each.
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            // An unclosed quote keeps the rest of the line, spaces included, as the last word.
            if (any) words.Add(word.ToString());
            return words.ToArray();
        }
    }
}
