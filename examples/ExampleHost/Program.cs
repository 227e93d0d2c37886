// The agent's part, and no more: an ITrace that prints what it receives, MWInvoke and ExchangeAutoDiscovery
// created and handed the trace object, then the calls given on the command line, in order, in one process.
// Usage: ExampleHost Method [arg ...] [/ Method [arg ...]] ...   (a string[] argument is comma-separated;
// arguments left off, and those given for out parameters (write -), are passed as their type's default)
// ExampleHost --edb [domain user password] plays the agent of the EDB utility module instead (EdbUtility.cs).
using System.Reflection;
using EXCHTRACELib;
using MonadTasks;

if (args.Length > 0 && args[0] == "--edb")
{
    EdbUtility.Run(args[1..]);
    return;
}

MWInvoke invoke = new MWInvoke();
ExchangeAutoDiscovery discovery = new ExchangeAutoDiscovery();
PrintingTrace trace = new PrintingTrace();
invoke.SetTraceObject(trace);
discovery.SetTraceObject(trace);

List<List<string>> calls = new List<List<string>> { new List<string>() };
foreach (string arg in args)
{
    if (arg == "/") calls.Add(new List<string>());
    else calls[^1].Add(arg);
}

foreach (List<string> call in calls.Where(c => c.Count > 0))
{
    object target = typeof(MWInvoke).GetMethod(call[0]) != null ? invoke : discovery;
    MethodInfo method = target.GetType().GetMethod(call[0]) ?? throw new ArgumentException("no such call: " + call[0]);
    ParameterInfo[] parameters = method.GetParameters();
    object[] values = new object[parameters.Length];
    for (int i = 0; i < parameters.Length; i++)
    {
        Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
        string text = i + 1 < call.Count && !parameters[i].IsOut ? call[i + 1] : null;
        values[i] = text == null ? (type.IsValueType ? Activator.CreateInstance(type) : null)
            : type == typeof(string[]) ? text.Split(',')
            : type == typeof(string) ? text
            : Convert.ChangeType(text, type);
    }
    Console.WriteLine($"> {string.Join(" ", call)}");
    object result = method.Invoke(target, values);
    Console.WriteLine($"{call[0]} returned {result ?? "(void)"}");
    for (int i = 0; i < parameters.Length; i++)
    {
        if (parameters[i].ParameterType.IsByRef && values[i] != null)
        {
            Print(parameters[i].Name, values[i]);
        }
    }
}

static void Print(string name, object value)
{
    Type type = value.GetType();
    if (type.IsPrimitive || type == typeof(string))
    {
        Console.WriteLine($"  {name} = {value}");
        return;
    }
    FieldInfo count = type.GetField("imbItemCount");
    foreach (FieldInfo field in type.GetFields())
    {
        object fieldValue = field.GetValue(value);
        if (fieldValue is Array items)
        {
            int shown = count != null ? (int)count.GetValue(value) : items.Length;
            Console.WriteLine($"  {name}.{field.Name}: {shown} shown");
            for (int i = 0; i < shown; i++)
            {
                object item = items.GetValue(i);
                Console.WriteLine("    [" + i + "] " + string.Join(", ", item.GetType().GetFields().Select(f => f.Name + "=" + f.GetValue(item))));
            }
        }
        else
        {
            Console.WriteLine($"  {name}.{field.Name} = {fieldValue}");
        }
    }
}

class PrintingTrace : ITrace
{
    public void Trace(int nLevel, int nFlag, string message) => Console.WriteLine($"  Trace({nLevel}, {nFlag}) {message}");
    public void OnProgress(int taskId, string MailboxName, long mailboxSize, string statusMessage, int Progress, int statusCode) => Console.WriteLine($"  OnProgress({taskId}, {MailboxName}, {mailboxSize}, {statusMessage}, {Progress}, {statusCode})");
    public void OnError(int taskId, string MailboxName, string ErrorMessage, int statusCode) => Console.WriteLine($"  OnError({taskId}, {MailboxName}, {ErrorMessage}, {statusCode})");
    public void SetCallBackupInfo(ref int pThis, ref int pOnProgressCallBack, ref int pOnErrorCallBack) => Console.WriteLine("  SetCallBackupInfo");
}
