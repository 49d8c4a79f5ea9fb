/// <summary>
/// Four integer fields holding one sprite's vertex indices.
/// </summary>
public struct SpriteVertexIndex
{
	public int one;
	public int two;
	public int three;
	public int four;
}
