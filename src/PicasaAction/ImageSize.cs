namespace PicasaAction
{
	/// <summary>
	/// 업로드할 이미지의 최대 가로, 세로 크기.
	/// </summary>
	public enum ImageSize
	{
		Size_800,
		Size_1024,
		Size_1600,
		Size_2048
	}
}
