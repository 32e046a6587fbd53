using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

public static class AdaptHelper
{
    /// <summary>
    /// A script method an adaptor forwards to, found by name and parameter count.
    /// </summary>
    public class AdaptMethod
    {
        public string Name;
        public int ParamCount;
    }
}

/// <summary>
/// Base of adaptors that forward to script methods by slot: GetAdaptMethods lists them, and each
/// is looked up on the script type at its first call and cached.
/// </summary>
public abstract class MyAdaptor : CrossBindingAdaptorType
{
    protected AppDomain m_AppDomain;
    protected ILTypeInstance m_Instance;
    private AdaptHelper.AdaptMethod[] m_AdaptMethods;
    private IMethod[] m_Methods;
    private bool[] m_Looked;

    public ILTypeInstance ILInstance { get { return m_Instance; } set { m_Instance = value; } }

    public MyAdaptor(AppDomain appdomain, ILTypeInstance instance)
    {
        m_AppDomain = appdomain;
        m_Instance = instance;
        m_AdaptMethods = GetAdaptMethods();
        m_Methods = new IMethod[m_AdaptMethods.Length];
        m_Looked = new bool[m_AdaptMethods.Length];
    }

    protected abstract AdaptHelper.AdaptMethod[] GetAdaptMethods();

    protected object Invoke(int index, params object[] p)
    {
        if (!m_Looked[index])
        {
            m_Methods[index] = m_Instance.Type.GetMethod(m_AdaptMethods[index].Name, m_AdaptMethods[index].ParamCount);
            m_Looked[index] = true;
        }
        return m_AppDomain.Invoke(m_Methods[index], m_Instance, p);
    }
}
