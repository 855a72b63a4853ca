namespace TelneMex{
/// <summary>
/// Display settings read every frame. The one instance exists from the start, with world labels
/// shown at scale 1.
/// </summary>
public class CgSettings{public static CgSettings Instance=new CgSettings();public bool showWorldLabels=true;public float worldLabelScale=1f;}
}
