/// <summary>
/// Names, URL and layer, shading and expression lists of one file.
/// </summary>
public class FileData
{
	public string[] layer;
    public string name;
    public string[] shading;
    public string[] expression;
	public string url;
}
