/// <summary>
/// Serializable pair of a product's Apple and Android identifier strings.
/// </summary>
[System.Serializable]
public class ProductIdentifier 
{
	public string appleId;
	public string androidId;
}
