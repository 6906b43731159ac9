// Stand-in for Unity UI Extensions' UIPolygon (UnityEngine.UI.Extensions): a graphic polygon whose vertex distances are
// held (six sides and the closing vertex); nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UIPolygon : MaskableGraphic
    {
        public int sides = 6;
        public float[] VerticesDistances = new float[7];
    }
}
