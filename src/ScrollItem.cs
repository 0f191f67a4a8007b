/*
 * One level tile in a scroll list. InitializeScrollItem stores the ids, state, layer, label and
 * atlas. BuildItem then picks a mesh for the state and clones a label. SetActive and UnsetActive
 * switch between highlighted and normal meshes and label colours. UpdateState reads level_type for
 * the tale and level from the Statistics table and rebuilds the tile.
 */
using UnityEngine;

// This class represents element of the scroll list.

public class ScrollItem : MonoBehaviour
{

	ItemTypes type;				// Item type.
	string itemNumberText;		// Item text.
	int layerIndex;             

	bool isBuilded;				// Flag shows that item is builded.

	GKText gkT;					// Text mesh

	GameObject textObject;		// Text game object

	float width;				// Width of item
	float height;				// Height of item
	Shader shader;

	int tale_id;
	int level_id;


	/// <summary>
	/// Shared mesh array: 0 is closed, 1–3 are normal open, easy and hard, and 4–6 are their
	/// highlighted versions.
	/// </summary>
	Mesh[] mesh;
	MeshFilter mf;

	/// <summary>
	/// Every item opens its own database object on the same file.
	/// </summary>
	SqliteDatabase sqlDB = new SqliteDatabase("stardustDB1.sqlite");
	string query;
	DataTable dt;

	// Type of item
	public ItemTypes Type
	{
		get
		{
			return type;
		}
	}

    public int ItemNumber
    {
        get
        {
            return level_id;
        }
    }

    /// <summary>
    /// Must run before BuildItem, which needs the mesh filter and layer set here.
    /// </summary>
    public void InitializeScrollItem(int tale_id, int level_id, ItemTypes type, string layerName, string text, Texture2D starAtlas)
    {
        mf = GetComponent<MeshFilter>();
		this.type = type;
		this.tale_id = tale_id;
        this.level_id = level_id;
		layerIndex = LayerMask.NameToLayer(layerName);
		itemNumberText = text;

		// Sets the atlas on the shared material, so every renderer using that material sees it.
		renderer.sharedMaterial.mainTexture = starAtlas;
	}

	public void SetActive()
	{
		// Until BuildItem has run, this call does nothing.
		if (isBuilded)
		{
			switch(this.type)
			{
			case ItemTypes.OPEN_TO_PLAY:
				mf.mesh = mesh[4];
				break;
			case ItemTypes.CLOSED_TO_PLAY:
				break;
			case ItemTypes.PLAYED_ON_EASY_MODE:
				mf.mesh = mesh[5];
				break;
			case ItemTypes.PLAYED_ON_HARD_MODE:
				mf.mesh = mesh[6];
				break;
			}

			// Closed tiles have no label, so there is no text to recolour.
			if (this.type != ItemTypes.CLOSED_TO_PLAY)
			{
				gkT.topColor = gkT.bottomColor = new Color(114f / 255f, 47f / 255f, 13f / 255f, 1.0f);
				gkT.ForceUpdateMesh();
			}

		}
	}



	public void UpdateState()
	{
		if (isBuilded)
		{
            // Expects at least one matching row and casts its level_type value to int, then to
            // ItemTypes.
            query = "SELECT * FROM Statistics WHERE tale_id = " + tale_id + " AND level_id = " + level_id;
            dt = sqlDB.ExecuteQuery(query);
            type = (ItemTypes)((int)dt[0]["level_type"]);
            // Clearing the flag lets BuildItem run again with the stored size, template, shader
            // and meshes.
            isBuilded = false;
			BuildItem(width, height, textTemplate, shader, mesh);
		}
	}

	public void UnsetActive()
	{
		if (isBuilded)
		{
			switch(type)
			{
			case ItemTypes.OPEN_TO_PLAY:
				mf.mesh = mesh[1];
				gkT.topColor = gkT.bottomColor = new Color(Color.white.r, Color.white.g, Color.white.b, 1.0f);
				gkT.ForceUpdateMesh();
				break;
			case ItemTypes.CLOSED_TO_PLAY:
				break;
			case ItemTypes.PLAYED_ON_EASY_MODE:
				mf.mesh = mesh[2];
				gkT.topColor = gkT.bottomColor = new Color(16f / 255f, 119f / 255f, 135f / 255f, 1.0f);
				gkT.ForceUpdateMesh();
				break;
			case ItemTypes.PLAYED_ON_HARD_MODE:
				mf.mesh = mesh[3];
				gkT.topColor = gkT.bottomColor = new Color(148f / 255f, 60f / 255f, 2f / 255f, 1.0f);
				gkT.ForceUpdateMesh();
				break;
			}
		}
	}

	/// <summary>
	/// Shared by all items, so the first non-null template passed in is kept.
	/// </summary>
	static GameObject textTemplate = null;

	public void BuildItem(float width, float height, GameObject text, Shader shader, Mesh[] meshes)
	{
		// Runs once per build. Only UpdateState resets the flag.
		if (!isBuilded)
		{
			isBuilded = true;
			this.width = width;
			this.height = height;
			if (textTemplate == null)
			{
				textTemplate = text;
			}

			// Later calls keep the first mesh array and shader.
			if (mesh == null)
			{
				mesh = meshes;
			}

			if (this.shader == null)
			{
				this.shader = shader;
			}

			if (textObject == null)
			{
				textObject = Object.Instantiate(textTemplate) as GameObject;
				// Scale (1,1,1) becomes (1,1.16,1) and then (0.85,0.986,0.85).
				textObject.transform.localScale += new Vector3(0, 0.16f, 0);
				textObject.transform.localScale *= 0.85f;
				textObject.transform.parent = transform;
				textObject.transform.localPosition = new Vector3(0.0f - 0.16f, 0.4f, 0 - 0.01f);
				textObject.name = "itemsText";
				textObject.layer = layerIndex;
			}

			if (gkT == null)
			{
				gkT = textObject.GetComponent<GKText>();
				gkT.mesh = null;
				gkT.text = itemNumberText;
			}

			switch(type)
			{
			case ItemTypes.OPEN_TO_PLAY:
				mf.mesh = mesh[1];
				gkT.topColor = gkT.bottomColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				break;
			case ItemTypes.CLOSED_TO_PLAY:
				mf.mesh = mesh[0];
                // Closed and unrecognised states destroy the label and clear gkT.
                Object.Destroy(textObject);
                gkT = null;
                break;
			case ItemTypes.PLAYED_ON_EASY_MODE:
				mf.mesh = mesh[2];
				gkT.topColor = gkT.bottomColor = new Color(16f / 255f, 119f / 255f, 135f / 255f, 1.0f);
				break;
			case ItemTypes.PLAYED_ON_HARD_MODE:
				mf.mesh = mesh[3];
				gkT.topColor = gkT.bottomColor = new Color(148f / 255f, 60f / 255f, 2f / 255f, 1.0f);
				break;
			default:
				mf.mesh = mesh[0];
                Object.Destroy(textObject);
                gkT = null;
                break;
			}

			if (gkT != null)
			{
				gkT.ForceUpdateMesh();
			}
		}
	}
}
