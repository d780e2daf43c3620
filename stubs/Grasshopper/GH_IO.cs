// Stand-in for GH_IO (GH_IO.Serialization), Grasshopper's file chunks, with the calls GH_Pug makes.
namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetString(string itemName, string itemValue);
    }

    public interface GH_IReader
    {
        bool TryGetString(string itemName, ref string itemValue);
    }
}
