/// <summary>
/// Wraps one GlumpInfo, fixed at construction, for use as a model.
/// </summary>
public class GlumpModel
{
	public readonly GlumpInfo glumpInfo;

	public GlumpModel( GlumpInfo glumpInfo ) {
		this.glumpInfo = glumpInfo;
	}
}
