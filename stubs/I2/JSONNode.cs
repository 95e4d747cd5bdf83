// Stand-in for I2 Localization's SimpleJSON node, not the real thing: it hands parsing on to Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace I2.Loc.SimpleJSON
{
    public class JSONNode
    {
        private readonly JToken _token;

        private JSONNode(JToken token) => _token = token;

        public static JSONNode Parse(string aJSON) => new(JToken.Parse(aJSON));

        public override string ToString() => _token.ToString(Newtonsoft.Json.Formatting.None);
    }
}
