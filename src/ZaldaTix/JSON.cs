using System.Globalization;
using System.Text.Json;

namespace ZaldaTix {
  /// <summary>
  /// Parses JSON text through System.Text.Json.
  /// </summary>
  public static class JSON {
    public static JSONNode Parse(string aJSON) {
      using (JsonDocument document = JsonDocument.Parse(aJSON)) {
        // Clone lets the element outlive the document disposed on return.
        return new JSONNode(document.RootElement.Clone());
      }
    }
  }

  /// <summary>
  /// A node of parsed JSON. A missing key reads as empty: Value "" and AsInt 0.
  /// </summary>
  public class JSONNode {

    private readonly JsonElement element;

    internal JSONNode(JsonElement element) {
      this.element = element;
    }

    public JSONNode this[string aKey] {
      get {
        JsonElement child;
        // A missing key, or a key on a non-object, gives an undefined element, so chains like
        // a["b"]["c"] never throw.
        return new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out child) ? child : default(JsonElement));
      }
    }

    public string Value {
      get {
        switch (element.ValueKind) {
          case JsonValueKind.String:
            return element.GetString();
          case JsonValueKind.Undefined:
          case JsonValueKind.Null:
            return "";
          default:
            return element.GetRawText();
        }
      }
    }

    public int AsInt {
      get {
        double value;
        // Truncates toward zero: 2.9 gives 2, -2.9 gives -2; text that isn't a number gives 0.
        return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)value : 0;
      }
    }

    public static implicit operator int(JSONNode d) {
      return d.AsInt;
    }

  }
}
