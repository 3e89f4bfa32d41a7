/*
 * Holds one named feature and its string value, both copied from the constructor.
 */
namespace BELLERO.Client.Common
{
    public class Feature
    {
        public string name;
        public string value;

        public Feature(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
