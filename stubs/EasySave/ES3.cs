// Stand-in for Easy Save 3 (ES3, ES3File, ES3Settings, ES3Type, ES3Reader, ES3Writer): keys and values
// kept in real files under the save folder, the values written as JSON by Newtonsoft.Json.
namespace ES3Internal
{
    // Finds the ES3Type that reads and writes a given type.
    public static class ES3TypeMgr
    {
    }
}

public static class ES3
{
}

public class ES3Settings
{
}

public class ES3File
{
}

public abstract class ES3Type
{
    public bool isPrimitive;

    protected ES3Type(System.Type type)
    {
    }

    public abstract void Write(object obj, ES3Writer writer);

    public abstract object Read<T>(ES3Reader reader);
}

public abstract class ES3Reader
{
}

public abstract class ES3Writer
{
}
