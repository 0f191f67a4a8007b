/*
 * Builds and animates a procedural 3D book in Unity: a cover whose boards fold around a curved
 * spine, two page stacks with their edges, a page that wraps around a moving fold line as it
 * turns, that page's shadow, and trigger colliders for the two resting pages. Start adds the
 * renderers, mesh filters and colliders that Update later fills. Update rebuilds the cover only
 * when progress changes, and rebuilds the pages only when progress, book_progress, pages_progress
 * or the changed flag differ from the last run. The cover stage leaves the rotated board anchors
 * left0..right2 in fields for the page stage to read, so the cover stage has to run first in each
 * frame. SetTex and SetContentTex put page and contents textures on materials and record in
 * texturesPages which Page each material name shows, so a page's textures are unloaded once no
 * material name still maps to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Cover : MonoBehaviour {

	/// <summary>
	/// Page size in local units. PAGE_WIDTH / COLUMNS = 0.15 is the length of each strip segment
	/// built in Update, and page vertices span y from -PAGE_HEIGHT/2 to +PAGE_HEIGHT/2, which is
	/// -2.25 to 2.25.
	/// </summary>
	public const float PAGE_WIDTH = 3.0f;
	public const float PAGE_HEIGHT = 4.5f;

	public const float THICKNESS = 0.5f;
	/// <summary>
	/// COVER_THICKNESS places each board's faces at z 0, -0.015 and -0.03, and ten times its value
	/// (-0.3) is the z the pages are pushed to. COVER_SCALE makes the board taller than a page:
	/// 2.25 * 1.05 = 2.3625 half height.
	/// </summary>
	public const float COVER_THICKNESS = 0.03f;
	public const float COVER_SCALE = 1.05f;
	/// <summary>
	/// Used only as a UV coordinate. Paired with 0.99, it keeps the inset vertices just inside the
	/// texture border.
	/// </summary>
	public const float COVER_ROUNDNESS = 0.01f;
	/// <summary>
	/// Bounds for the distance the spine arc's centre is pushed out: 0.3 when the cover is fully
	/// folded and 5 when it is open. COVER_MIN_RAD is also used as a 0.3 delay in the page-turn
	/// timing.
	/// </summary>
	public const float COVER_MIN_RAD = 0.3f;
	public const float COVER_MAX_RAD = 5f;
	
	/// <summary>
	/// Grid resolution of each page. ALL_ROWS equals (COLUMNS + 1) * (ROWS + 1) = 441, the vertex
	/// count of one page grid. The literals 44, 42 and 492 and the grid triangle indexing in Update
	/// all assume COLUMNS = ROWS = 20.
	/// </summary>
	public const int COLUMNS = 20;
	public const int ROWS = 20;
	public const int ALL_ROWS = COLUMNS * ROWS + COLUMNS + ROWS + 1;


	/// <summary>
	/// When set, the page grids are laid out flat from the spine instead of following the curved
	/// strips, and the curved shape is blended back in as the cover folds or a page turns.
	/// </summary>
	public bool isFlat;
	public Book book;
	public Material[] cover_materials;
	public Transform cover_shadow;
	/// <summary>
	/// Cover fold amount, clamped to -1..1 in Update. At 0 neither board turns. Positive values
	/// turn the left board and negative values turn the right one, by up to half a turn at ±1.
	/// </summary>
	public float progress;
	/// <summary>
	/// Sentinel outside the -1..1 range, so the first Update always builds the cover mesh.
	/// </summary>
	private float prev_progress = -999f;
	private Renderer rend;
	private Mesh mesh;
	/// <summary>
	/// End value, in degrees, of the fold-line tilt while a page turns right to left. The
	/// left-to-right turn uses the mirrored value 360 - flip_angle.
	/// </summary>
	public float flip_angle = 20f;

	/// <summary>
	/// Board anchors, reset on each cover rebuild and then turned with their board. left0/right0
	/// sit at the outer edges (x = ∓3.25), left1/right1 at the spine edges (x = ∓0.25), and
	/// left2/right2 at the same x as left1/right1 but half the cover depth. The spine arc reads
	/// left2/right2; the page strips read the other four.
	/// </summary>
	[HideInInspector]
	public Vector3 left0, left1, left2, right0, right1, right2;

	public GameObject cover_gameobject;
	public GameObject left_page_go, right_page_go;
	private MeshCollider left_page_collider;
	private MeshCollider right_page_collider;

	private Mesh left_page_mesh, right_page_mesh;

	public Transform shadow;
	private Transform shadowTransform;

	public Material[] pages_materials;
	public Material[] flipping_page_materials;
	public Material contents_left_material;
	public Material contents_right_material;

	/// <summary>
	/// Results written for other code: book_center is the mean of the four strip end points, and
	/// flip_page_corner_center is the middle of the turning page's outer edge.
	/// </summary>
	public Vector3 book_center, flip_page_corner_center;

	/// <summary>
	/// Clamped to 0..1 and used as lerp. It slides the point where the two page stacks meet from
	/// left1 to right1, and it also shifts the strip angles and the edge UVs.
	/// </summary>
	public float book_progress;

	/// <summary>
	/// Angle in degrees of the turning page's outer edge, plus 90. It is written only while the
	/// flip block runs.
	/// </summary>
	public float flip_page_angle;
	
	public enum FlipSide {left2right, right2left};
	public FlipSide flip_side;
	/// <summary>
	/// Page-turn amount. Exactly 0 or 1 means the pages are at rest: the colliders are refreshed,
	/// and the turning page and its shadow are hidden.
	/// </summary>
	public float pages_progress;
	public GameObject pages_gameobject;
	public GameObject flipping_page_gameobject;
	private Renderer pages_renderer;
	private Renderer flipping_page_renderer;
	private Renderer contents_current_renderer, contents_selected_renderer;
	private Mesh pages_mesh;
	private Mesh flipping_page_mesh;
	private Mesh contents_current_mesh, contents_selected_mesh;
	/// <summary>
	/// Maps a material name to the Page whose textures that material currently shows. SetTex uses
	/// it to tell when a page's textures are no longer on any material.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, Page> texturesPages = new Dictionary<string, Page>();
	/// <summary>
	/// Sentinels that make the first Update fail the early-return check, so the pages are built at
	/// least once.
	/// </summary>
	private float prev_book_progress = -1f;
	private float prev_cover_progress = -999f;
	private float prev_pages_progress = -999f;
	/// <summary>
	/// These flags gate the building of triangles and submesh counts. After the first pass only
	/// vertices (and, for the pages, UVs) are replaced, because the topology never changes.
	/// </summary>
	private bool first_time = true;
	private bool pages_first_time = true;

	/// <summary>
	/// Set by other code to force one page rebuild when no progress value changed. It is cleared at
	/// the end of Update.
	/// </summary>
	public bool changed;

	public Cover () {}

	/**
	 * sets the textures of the cover
	 */
	private void setCoverTextures () {
		// The five names are indexed in step with the five cover submeshes built in Update, so
		// cover_materials needs at least five entries, and its order decides which texture lands
		// on which part of the cover.
		string[] names = new string[5] {"cover-1", "cover-2", "inside-1", "inside-2", "side"};
		//user is reading a book
		if (Singleton<BooksManager>.instance.inProgress) {
			for (int i = 0; i < 5; ++ i) {
				string path = LanguagesManager.sharedObject().currentLanguage 
					+ "/" + Singleton<BooksManager>.instance.currentBook + "/Cover/" + names[i];
				Texture2D tex = Resources.Load(path) as Texture2D;
				cover_materials[i].mainTexture = tex;
			}
		}
		//in the library
		else {
			for (int i = 0; i < 5; ++ i) {
				string path = CustomFunctions.CombinePath(new string[] {Singleton<BooksManager>.instance.currentBook, "Cover", names[i]});
				Texture2D tex = Singleton<AssetBundleManager2>.instance.GetResource(path) as Texture2D;

				// A missing texture is retried with every '-' in the whole path replaced by '_'.
				// If both lookups fail, the material gets a null texture.
				if(tex == null)
				{
					tex = Singleton<AssetBundleManager2>.instance.GetResource(path.Replace("-","_")) as Texture2D;
				}

				cover_materials[i].mainTexture = tex;
			}
		}
	}

	public void unloadAllResources () {
	}

	/**
	 * remove the references to the textures and unload them
	 */
	void OnDisable () {
		// Each texture is detached from its material before it is passed to unloadAsset, so no
		// cover material keeps pointing at it.
		for (int i = 0; i < cover_materials.Length; i++) {
			Texture tex = cover_materials[i].mainTexture;
			cover_materials[i].mainTexture = null;
			Singleton<AssetBundleManager2>.instance.unloadAsset(tex);
		}
	}

	/// <summary>
	/// Textures are assigned before the materials go to the new renderer. Update writes into the
	/// meshes, colliders and shadowTransform created here. The two collider meshes start empty and
	/// are filled only when no page is turning.
	/// </summary>
	private void Start () {
		setCoverTextures ();
		rend = cover_gameobject.AddComponent<MeshRenderer>();
		mesh = cover_gameobject.AddComponent<MeshFilter>().mesh;
		rend.materials = cover_materials;
		cover_shadow.renderer.enabled = true;
		
		pages_renderer = pages_gameobject.AddComponent<MeshRenderer>();
		pages_mesh = pages_gameobject.AddComponent<MeshFilter>().mesh;
		
		flipping_page_renderer = flipping_page_gameobject.AddComponent<MeshRenderer>();
		flipping_page_mesh = flipping_page_gameobject.AddComponent<MeshFilter>().mesh;
		
		left_page_collider = left_page_go.AddComponent<MeshCollider>();
		right_page_collider = right_page_go.AddComponent<MeshCollider>();
		left_page_mesh = new Mesh();
		right_page_mesh = new Mesh();
		left_page_collider.isTrigger = true;
		right_page_collider.isTrigger = true;
		
		shadowTransform = shadow.transform;
	}

	/// <summary>
	/// Runs in two stages. The cover stage rebuilds the cover mesh and the board anchors whenever
	/// progress changed. The page stage returns early if nothing it reads changed; otherwise it
	/// picks the page materials, builds the stack strips and the two page grids, folds the turning
	/// page, places its shadow and refreshes the resting-page colliders.
	/// </summary>
	private void Update () {
		Vector3 center = Vector3.zero;
		Vector3[] vertices;
		Vector2[] uvs;
		List<int[]> submeshes;
		int index = 0;
		// Exact float comparison: any change at all, even one later undone by the clamp, triggers
		// a full cover rebuild.
		if (prev_progress != progress) {
			progress = Mathf.Clamp (progress, -1f, 1f);
			prev_progress = progress;
			// Each turning board is rotated twice by bend_angle, so the total turn is progress *
			// π. For example, at 0.5 it is π/2 and at 1 it is π.
			float bend_angle = progress * Mathf.PI / 2;
			float cos = Mathf.Cos (bend_angle);
			float sin = Mathf.Sin (bend_angle);
			// Shadow under the cover. For example, progress 0.5 gives sin = 0.707 and
			// light_progress = 0.771, so the x scale is Lerp(1, 0.5, 0.771) = 0.615 and the x
			// position is 1.349.
			float light_progress = Mathf.Clamp(sin * 1.09f, -1.0f, 1.0f);
			cover_shadow.localScale = new Vector3(Mathf.Lerp(1.0f, 0.5f, Mathf.Abs(light_progress)), 0.73f, 1.0f);
			cover_shadow.localPosition = new Vector3(light_progress * 1.75f, 0f, 0.02f);

			// Each board face has 4 outer plus 4 inset vertices, and the spine has 6 rings of 8
			// vertices: 32 + 48 = 80.
			vertices = new Vector3[4 * 8 + 6 * 8];
			uvs = new Vector2[vertices.Length];
			// Derived sizes: v_cover = 2.3625, h_page = 3.4 - 0.0315 = 3.3685, v_page = 2.331,
			// spine_page = 0.2815. The inset rectangle is smaller by one scaled cover thickness.
			float h_cover = 3.4f;
			float v_cover = PAGE_HEIGHT / 2 * COVER_SCALE;
			float spine = 0.25f;
			float roundness = COVER_ROUNDNESS;
			float h_page = h_cover - COVER_THICKNESS * COVER_SCALE;
			float v_page = v_cover - COVER_THICKNESS * COVER_SCALE;
			float spine_page = spine + COVER_THICKNESS * COVER_SCALE;
			// Anchors are reset on every rebuild, so each rotation below starts from the open pose
			// instead of compounding the previous frame's rotation.
			left0 = new Vector3 (-3.25f, 0, -COVER_THICKNESS);
			
			left1 = new Vector3 (-.25f, 0, -COVER_THICKNESS);
			left2 = new Vector3 (-.25f, 0, -COVER_THICKNESS / 2);
			right0 = new Vector3 (3.25f, 0, -COVER_THICKNESS);
			right1 = new Vector3 (.25f, 0, -COVER_THICKNESS);
			right2 = new Vector3 (.25f, 0, -COVER_THICKNESS / 2);

			submeshes = new List<int[]> ();
			// c selects one of the two faces of a board and v selects the board (-1 left, 1
			// right). The four passes produce the four board submeshes in the order (c, v) =
			// (-1,-1), (-1,1), (1,-1), (1,1).
			for (int c = -1; c <= 1; c += 2) {
				float z_outer = -COVER_THICKNESS / 2;
				// The outer rectangle always sits at half depth. The inset rectangle sits at 0 for
				// one face and at -COVER_THICKNESS for the other, so the two faces bevel in
				// opposite directions.
				float z_inner = c == -1 ? 0 : -COVER_THICKNESS;
				// Mirroring y with sign reverses the winding, so the same index pattern produces
				// faces pointing opposite ways for the two values of c.
				int sign = c == -1 ? -1 : 1;
				for (int v = -1; v <= 1; v += 2) {
					// Left board x runs from -3.65 + 0.25 = -3.4 to -3.65 + 3.4 = -0.25. The right
					// board runs from 0.25 to 3.4, leaving a 0.5 gap for the spine.
					float offsetx = v == -1 ? -(h_cover + spine) : 0.0f;
					int start_index = index;
					// Vertices 0 to 3 form the outer rectangle. Their UVs swap corners between the
					// two faces, so each face maps its texture the right way round.
					uvs[index] = new Vector2(c == -1 ? 0 : 1, c == -1 ? 0 : 1);
					vertices[index ++] = new Vector3 (offsetx + h_cover, sign * v_cover, z_outer);
					uvs[index] = new Vector2(c == -1 ? 1 : 0, c == -1 ? 0 : 1);
					vertices[index ++] = new Vector3 (offsetx + spine, sign * v_cover, z_outer);
					uvs[index] = new Vector2(c == -1 ? 1 : 0, c == -1 ? 1 : 0);
					vertices[index ++] = new Vector3 (offsetx + spine, -sign * v_cover, z_outer);
					uvs[index] = new Vector2(c == -1 ? 0 : 1, c == -1 ? 1 : 0);
					vertices[index ++] = new Vector3 (offsetx + h_cover, -sign * v_cover, z_outer);

					// Vertices 4 to 7 form the inset rectangle, with UVs pulled in to roundness
					// and 0.99.
					uvs[index] = new Vector2(c == -1 ? roundness : 0.99f, c == -1 ? roundness : 0.99f);
					vertices[index ++] = new Vector3 (offsetx + h_page, sign * v_page, z_inner);
					uvs[index] = new Vector2(c == -1 ? 0.99f : roundness, c == -1 ? roundness : 0.99f);
					vertices[index ++] = new Vector3 (offsetx + spine_page, sign * v_page, z_inner);
					uvs[index] = new Vector2(c == -1 ? 0.99f : roundness, c == -1 ? 0.99f : roundness);
					vertices[index ++] = new Vector3 (offsetx + spine_page, -sign * v_page, z_inner);
					uvs[index] = new Vector2(c == -1 ? roundness : 0.99f, c == -1 ? 0.99f : roundness);
					vertices[index ++] = new Vector3 (offsetx + h_page, -sign * v_page, z_inner);
					// Only one board turns: the right board for negative progress and the left
					// board for positive progress. At progress 0 neither turns, and center stays
					// at the origin.
					if (progress < 0 && v == 1 || progress > 0 && v == -1) {
						// First pivot, on the far side of the spine: x = 0.125 for the left board
						// and -0.125 for the right. The vertex loop below is a rotation in the xz
						// plane: x' = cos·px − sin·pz, z' = sin·px + cos·pz about this point.
						Vector3 rotation_point = new Vector3(v * -0.5f / 2f, 0f, -0.03f);
						center = rotation_point;
						for (int i = start_index; i < index; ++ i) {
							Vector3 p = vertices[i] - rotation_point;
							vertices[i].x = cos * p.x - sin * p.z + rotation_point.x;
							vertices[i].z = sin * p.x + cos * p.z + rotation_point.z;
						}
						// Anchors are turned only on the c == -1 pass. Each board is visited
						// twice, and turning the anchors on both passes would rotate them twice.
						if (c == -1) {
							if (progress > 0 && v == -1) {
								Vector3 p = left0 - rotation_point;
								left0.x = cos * p.x - sin * p.z + rotation_point.x;
								left0.z = sin * p.x + cos * p.z + rotation_point.z;
								p = left1 - rotation_point;
								left1.x = cos * p.x - sin * p.z + rotation_point.x;
								left1.z = sin * p.x + cos * p.z + rotation_point.z;
								p = left2 - rotation_point;
								left2.x = cos * p.x - sin * p.z + rotation_point.x;
								left2.z = sin * p.x + cos * p.z + rotation_point.z;
							}
							if (progress < 0 && v == 1) {
								Vector3 p = right0 - rotation_point;
								right0.x = cos * p.x - sin * p.z + rotation_point.x;
								right0.z = sin * p.x + cos * p.z + rotation_point.z;
								p = right1 - rotation_point;
								right1.x = cos * p.x - sin * p.z + rotation_point.x;
								right1.z = sin * p.x + cos * p.z + rotation_point.z;
								p = right2 - rotation_point;
								right2.x = cos * p.x - sin * p.z + rotation_point.x;
								right2.z = sin * p.x + cos * p.z + rotation_point.z;
							}
						}
						// Second pivot: the near-side point (v * 0.125), carried along by the
						// first rotation. Worked case, left board at progress 1: its outer edge
						// goes from x = -3.4 to (0.11, z -3.555) after the first turn, then to
						// (3.4, z -0.295) after the second, lying over the right side about 0.3
						// deep.
						Vector3 point = new Vector3(v * 0.5f / 2f, 0f, -0.03f) - rotation_point;
						rotation_point.x = cos * point.x - sin * point.z + rotation_point.x;
						rotation_point.z = sin * point.x + cos * point.z + rotation_point.z;
						// The spine arc's base point is the midpoint of the two pivots after
						// rotation. For the left board at progress 1, that is (0.125, 0, -0.155).
						center = (rotation_point + center) / 2.0f;
						for (int i = start_index; i < index; ++ i) {
							Vector3 p = vertices[i] - rotation_point;
							vertices[i].x = cos * p.x - sin * p.z + rotation_point.x;
							vertices[i].z = sin * p.x + cos * p.z + rotation_point.z;
						}
						if (c == -1) {
							if (progress > 0 && v == -1) {
								Vector3 p = left0 - rotation_point;
								left0.x = cos * p.x - sin * p.z + rotation_point.x;
								left0.z = sin * p.x + cos * p.z + rotation_point.z;
								p = left1 - rotation_point;
								left1.x = cos * p.x - sin * p.z + rotation_point.x;
								left1.z = sin * p.x + cos * p.z + rotation_point.z;
								p = left2 - rotation_point;
								left2.x = cos * p.x - sin * p.z + rotation_point.x;
								left2.z = sin * p.x + cos * p.z + rotation_point.z;
							}
							if (progress < 0 && v == 1) {
								Vector3 p = right0 - rotation_point;
								right0.x = cos * p.x - sin * p.z + rotation_point.x;
								right0.z = sin * p.x + cos * p.z + rotation_point.z;
								p = right1 - rotation_point;
								right1.x = cos * p.x - sin * p.z + rotation_point.x;
								right1.z = sin * p.x + cos * p.z + rotation_point.z;
								p = right2 - rotation_point;
								right2.x = cos * p.x - sin * p.z + rotation_point.x;
								right2.z = sin * p.x + cos * p.z + rotation_point.z;
							}
						}
					}
					// Ten triangles per face: two cover the inset rectangle, and eight form the
					// bevel between the inset and the outer rectangle, which has no face of its
					// own.
					if (first_time) {
						int[] submesh = new int[30];
						int submeshesCount = 0;
						submesh[submeshesCount++] = 4 + start_index;
						submesh[submeshesCount++] = 7 + start_index;
						submesh[submeshesCount++] = 5 + start_index;

						submesh[submeshesCount++] = 7 + start_index;
						submesh[submeshesCount++] = 6 + start_index;
						submesh[submeshesCount++] = 5 + start_index;

						submesh[submeshesCount++] = 0 + start_index;
						submesh[submeshesCount++] = 4 + start_index;
						submesh[submeshesCount++] = 1 + start_index;

						submesh[submeshesCount++] = 1 + start_index;
						submesh[submeshesCount++] = 4 + start_index;
						submesh[submeshesCount++] = 5 + start_index;

						submesh[submeshesCount++] = 5 + start_index;
						submesh[submeshesCount++] = 2 + start_index;
						submesh[submeshesCount++] = 1 + start_index;

						submesh[submeshesCount++] = 5 + start_index;
						submesh[submeshesCount++] = 6 + start_index;
						submesh[submeshesCount++] = 2 + start_index;

						submesh[submeshesCount++] = 7 + start_index;
						submesh[submeshesCount++] = 2 + start_index;
						submesh[submeshesCount++] = 6 + start_index;

						submesh[submeshesCount++] = 7 + start_index;
						submesh[submeshesCount++] = 3 + start_index;
						submesh[submeshesCount++] = 2 + start_index;

						submesh[submeshesCount++] = 0 + start_index;
						submesh[submeshesCount++] = 3 + start_index;
						submesh[submeshesCount++] = 4 + start_index;

						submesh[submeshesCount++] = 4 + start_index;
						submesh[submeshesCount++] = 3 + start_index;
						submesh[submeshesCount++] = 7 + start_index;

						submeshes.Add(submesh);
					}
				}
			}
			// Pushes the arc centre away from the spine, along the direction at bend_angle - π/2.
			// For example, progress 0 moves it from the origin to (0, 0, -5), giving an almost
			// flat arc; progress 1 on the left board moves it 0.3 along +x, to (0.425, 0, -0.155).
			center += new Vector3(Mathf.Cos(bend_angle - Mathf.PI / 2), 0f, Mathf.Sin(bend_angle - Mathf.PI / 2)) * Mathf.Lerp(COVER_MIN_RAD, COVER_MAX_RAD, Mathf.Pow(1.0f - Mathf.Abs(progress), 2.0f));
			// The arc passes through left2, and its end angles are measured to left2 and right2.
			float radius = Vector3.Distance (center, left2);
			float angle0 = Mathf.Atan2(left2.z - center.z, left2.x - center.x);
			float angle1 = Mathf.Atan2(right2.z - center.z, right2.x - center.x);
			// Atan2 returns -π..π. When the two ends lie on opposite sides of the ±π seam, the gap
			// looks larger than π/2, so negative angles are moved into 0..2π to keep the arc
			// short.
			if (Mathf.Abs(angle0 - angle1) > Mathf.PI / 2) {
				if (angle0 < 0) {
					angle0 += Mathf.PI * 2;
				}
				if (angle1 < 0) {
					angle1 += Mathf.PI * 2;
				}
			}
			// Sorted so the rings step from angle0 up to angle1 in five equal segments, giving six
			// rings.
			if (angle0 > angle1) {
				float t = angle1;
				angle1 = angle0;
				angle0 = t;
			}
			float spiral_angle = angle0;
			float dangle = (angle1 - angle0) / 5;
			int half_circle_count = 0;
			int[] round_submesh = new int[5 * 2 * 6 * 3];
			for (int i = 0; i <= 5; ++ i) {
				Vector3 direction = new Vector3(Mathf.Cos(spiral_angle), 0, Mathf.Sin(spiral_angle));
				// The end rings have no thickness offset, so they meet the board edges. The inner
				// rings split into inner and outer surfaces COVER_THICKNESS / 2 either side of the
				// arc.
				float left_delta = (i == 0 || i == 5) ? 0f : COVER_THICKNESS / 2;
				int tmp_index = index;
				// Ring layout: 0/1 bottom outer, 2 bottom inner, 3 top inner, 4/5 top outer, 6 top
				// far, 7 bottom far. Pairs 0/1 and 4/5 share a position but differ by 0.5 in u, so
				// each half of the spine texture covers one surface.
				uvs[index] = new Vector2(i / 10f, 0f);
				vertices[index ++] = center + direction * (radius) + new Vector3 (0f, -v_cover, 0f);
				uvs[index] = new Vector2(i / 10f + 0.5f, 0f);
				vertices[index ++] = center + direction * (radius) + new Vector3 (0f, -v_cover, 0f);
				uvs[index] = new Vector2(i / 10f, roundness);
				vertices[index ++] = center + direction * (radius - left_delta) + new Vector3 (0f, -v_page, 0f);
				uvs[index] = new Vector2(i / 10f, 0.99f);
				vertices[index ++] = center + direction * (radius - left_delta) + new Vector3 (0f, v_page, 0f);
				uvs[index] = new Vector2(i / 10f, 1f);
				vertices[index ++] = center + direction * (radius) + new Vector3 (0f, v_cover, 0f);
				uvs[index] = new Vector2(i / 10f + 0.5f, 1f);
				vertices[index ++] = center + direction * (radius) + new Vector3 (0f, v_cover, 0f);
				uvs[index] = new Vector2(i / 10f + 0.5f, 0.99f);
				vertices[index ++] = center + direction * (radius + left_delta) + new Vector3 (0f, v_page, 0f);
				uvs[index] = new Vector2(i / 10f + 0.5f, roundness);
				vertices[index ++] = center + direction * (radius + left_delta) + new Vector3 (0f, -v_page, 0f);
				// Each segment links ring i (tmp_index) to ring i + 1 (tmp_index + 8) with 12
				// triangles (36 indices). The last ring has no successor, which is why 5 segments
				// fill exactly 180 entries.
				if (i != 5 && first_time) {
					round_submesh[half_circle_count ++] = tmp_index;
					round_submesh[half_circle_count ++] = tmp_index + 8;
					round_submesh[half_circle_count ++] = tmp_index + 2;
					round_submesh[half_circle_count ++] = tmp_index + 2;
					round_submesh[half_circle_count ++] = tmp_index + 8;
					round_submesh[half_circle_count ++] = tmp_index + 10;

					round_submesh[half_circle_count ++] = tmp_index + 2;
					round_submesh[half_circle_count ++] = tmp_index + 10;
					round_submesh[half_circle_count ++] = tmp_index + 3;
					round_submesh[half_circle_count ++] = tmp_index + 3;
					round_submesh[half_circle_count ++] = tmp_index + 10;
					round_submesh[half_circle_count ++] = tmp_index + 11;

					round_submesh[half_circle_count ++] = tmp_index + 3;
					round_submesh[half_circle_count ++] = tmp_index + 11;
					round_submesh[half_circle_count ++] = tmp_index + 4;
					round_submesh[half_circle_count ++] = tmp_index + 4;
					round_submesh[half_circle_count ++] = tmp_index + 11;
					round_submesh[half_circle_count ++] = tmp_index + 12;

					round_submesh[half_circle_count ++] = tmp_index + 1;
					round_submesh[half_circle_count ++] = tmp_index + 7;
					round_submesh[half_circle_count ++] = tmp_index + 9;
					round_submesh[half_circle_count ++] = tmp_index + 9;
					round_submesh[half_circle_count ++] = tmp_index + 7;
					round_submesh[half_circle_count ++] = tmp_index + 15;

					round_submesh[half_circle_count ++] = tmp_index + 7;
					round_submesh[half_circle_count ++] = tmp_index + 6;
					round_submesh[half_circle_count ++] = tmp_index + 15;
					round_submesh[half_circle_count ++] = tmp_index + 6;
					round_submesh[half_circle_count ++] = tmp_index + 14;
					round_submesh[half_circle_count ++] = tmp_index + 15;

					round_submesh[half_circle_count ++] = tmp_index + 6;
					round_submesh[half_circle_count ++] = tmp_index + 5;
					round_submesh[half_circle_count ++] = tmp_index + 14;
					round_submesh[half_circle_count ++] = tmp_index + 5;
					round_submesh[half_circle_count ++] = tmp_index + 13;
					round_submesh[half_circle_count ++] = tmp_index + 14;
				}
				spiral_angle += dangle;
			}
			submeshes.Add(round_submesh);
			// The five submeshes pair by index with the five materials given to the renderer in
			// Start. Later passes only move vertices and recompute normals, since UVs and
			// triangles don't depend on progress.
			if (first_time) {
				mesh.Clear ();
				mesh.vertices = vertices;
				mesh.uv = uvs;
				mesh.subMeshCount = submeshes.Count;
				for (int i = 0; i < submeshes.Count; ++ i) {
					mesh.SetTriangles (submeshes[i], i);
				}
				mesh.RecalculateNormals ();
			} else {
				mesh.vertices = vertices;
				mesh.RecalculateNormals();
			}
			first_time = false;
		}

		// Exact float comparisons against the values saved below. Any change to one of the three
		// progress values, or the changed flag, forces the whole page stage to run.
		if (progress == prev_cover_progress && prev_book_progress == book_progress && prev_pages_progress == pages_progress && !changed) {
			return;
		}

		Material[] flipping_page_m = new Material[flipping_page_materials.Length];
		Material[] pages_m = new Material[pages_materials.Length];

		// Slot 0 is the edge material. The left slot shows the contents material when the current
		// page has left contents and either no turn is in progress or the turn is right to left,
		// or when a left-to-right turn targets a contents page. The right slot below mirrors this
		// with the sides swapped.
		pages_m[0] = pages_materials[0];
		//left page: the current page shows the contents
		if ((pages_progress == 0 || pages_progress == 1 || flip_side == Cover.FlipSide.right2left) && book.pages[book.currentPage].isLeftContents) {
			pages_m[1] = contents_left_material;
		}
		//user is betwen pages so load in the target page the contents
		else if (pages_progress != 0 && pages_progress != 1 && flip_side == FlipSide.left2right && book.pages[book.flip_target_page].isContents) {
			pages_m[1] = contents_left_material;
		}
		else {
			pages_m[1] = pages_materials[1];
		}

		//right page
		if ((pages_progress == 0 || pages_progress == 1 || flip_side == FlipSide.left2right) && book.pages[book.currentPage].isRightContents) {
			pages_m[2] = contents_right_material;
		}
		//user is betwen pages so load in the target page the contents
		else if (pages_progress != 0 && pages_progress != 1 && flip_side == FlipSide.right2left && book.pages[book.flip_target_page].isContents) {
			pages_m[2] = contents_right_material;
		}
		else {
			pages_m[2] = pages_materials[2];
		}
			
		// Outside a turn, both turning-page slots stay null.
		if (pages_progress != 0 && pages_progress != 1) {
			flipping_page_m[0] = flipping_page_materials[0];
			flipping_page_m[1] = flipping_page_materials[1];
		}
		
		prev_pages_progress = pages_progress;
		prev_cover_progress = progress;
		prev_book_progress = book_progress;
		progress = Mathf.Clamp(progress, -1f, 1f);
		// Angle range of the page stacks. For example, progress 0 gives -π..0, progress 0.5 gives
		// -π/2..0, and progress -0.5 gives -π..-π/2, so the stacks follow whichever board has
		// turned.
		float min_angle = progress <= 0f ? -Mathf.PI : progress * Mathf.PI - Mathf.PI;
		float max_angle = progress >= 0f ? 0f : progress * Mathf.PI;
		float lerp = Mathf.Clamp01(book_progress);
		// The outer strips start 10% inside the range. The inner strips start between 10% and 30%
		// inside it, weighted by book_progress. For example, with the range -π..0 and lerp 0,
		// min_angle3 = -0.9π and max_angle3 = -0.3π.
		float min_angle1 = Mathf.Min(min_angle + (max_angle - min_angle) * 0.1f, max_angle);
		float min_angle3 = Mathf.Lerp(min_angle + (max_angle - min_angle) * 0.1f, Mathf.Min(min_angle + (max_angle - min_angle) * 0.3f, max_angle), lerp);
		float max_angle1 = Mathf.Max(max_angle - (max_angle - min_angle) * 0.1f, min_angle);
		float max_angle3 = Mathf.Lerp(Mathf.Max(min_angle, max_angle - (max_angle - min_angle) * 0.3f), max_angle - (max_angle - min_angle) * 0.1f, lerp);
		
		
		Vector3 left1_copy = left1;
		Vector3 right1_copy = right1;
		// Meeting point of the two inner strips, sliding from the left spine edge to the right one
		// as book_progress goes 0 to 1.
		center = Vector3.Lerp(left1, right1, lerp);
		// Targets for the inner strips: each outer anchor pushed 0.5 * lerp (or 0.5 * (1 - lerp))
		// along its board's bend direction, scaled by 0.5 to 1 as the cover folds.
		float front_cover_shift = Mathf.Lerp(0.5f, 1f, Mathf.Abs(progress));
		float min_bend_angle = progress > 0f ? progress * Mathf.PI - Mathf.PI / 2 : -Mathf.PI / 2;
		Vector3 min_pos = left0 + new Vector3(Mathf.Cos(min_bend_angle) * 0.5f * lerp * front_cover_shift, 0f, Mathf.Sin(min_bend_angle) * 0.5f * lerp * front_cover_shift);
		float max_bend_angle = progress < 0f ? progress * Mathf.PI - Mathf.PI / 2 : -Mathf.PI / 2;
		Vector3 max_pos = right0 + new Vector3(Mathf.Cos(max_bend_angle) * 0.5f * (1f - lerp) * front_cover_shift, 0f, Mathf.Sin(max_bend_angle) * 0.5f * (1f - lerp) * front_cover_shift);
		
		// Each holds 21 points of the inner strips. The page grids, the colliders and book_center
		// are built from them.
		Vector3[] bottomPart = new Vector3[COLUMNS + 1];
		Vector3[] topPart = new Vector3[COLUMNS + 1];
		// Four strips of 44 vertices (21 top/bottom pairs plus one duplicate pair) = 176, followed
		// by the two 441-vertex page grids.
		vertices = new Vector3[4 * (COLUMNS * 2 + 4) + ALL_ROWS * 2];
		uvs = new Vector2[vertices.Length];
		submeshes = new List<int[]> ();
		index = 0;
		int first_page = index;
		float angle = min_angle1;
		Vector3 pos_top1 = left1_copy;
		// Each step advances 0.15 along angle, then turns the heading 40% of the way toward the
		// anchor the strip curls to. Bearings above 0.1 rad are shifted down by 2π (for example,
		// 3.0 becomes -3.283) so they stay in the same negative range as the strip angles.
		for(int i = 0; i < COLUMNS; i++) {
			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 1);
			vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 1);
			vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
			pos_top1 += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;		
			float old_angle3 = Mathf.Atan2(left0.z - pos_top1.z, left0.x - pos_top1.x);
			if(old_angle3 > 0.1f) {
				old_angle3 = old_angle3 - Mathf.PI * 2f;
			}
			angle = angle - (angle - old_angle3) * 0.4f;

		}

		// The end pair closes the strip. The duplicate pair carries u = 0 and u = 1, so the
		// fore-edge cap gets its own texture span.
		uvs[index] = new Vector2(0, 1);
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(0, 1);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
		
		uvs[index] = new Vector2(0, 1); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(1, 1);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
		
		// The second strip starts at the meeting point and curls toward min_pos. Its v coordinate
		// is 1 - lerp, between the outer strips' v of 1 and 0.
		angle = min_angle3;
		pos_top1 = center;
		for(int i = 0; i < COLUMNS; i++) {
			bottomPart[i] = pos_top1;

			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 1 - lerp);
			vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 1 - lerp);
			vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
			pos_top1 += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;		
			float old_angle3 = Mathf.Atan2(min_pos.z - pos_top1.z, min_pos.x - pos_top1.x);
			if(old_angle3 > 0.1f) {
				old_angle3 = old_angle3 - Mathf.PI * 2f;
			}
			angle = angle - (angle - old_angle3) * 0.4f;
		}
		bottomPart[COLUMNS] = pos_top1;

		uvs[index] = new Vector2(0, 1 - lerp); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(0, 1 - lerp);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);

		uvs[index] = new Vector2(0, 1 - lerp); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(1, 1 - lerp);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
		
		// last_page marks the start of the third strip. Together with first_page, it lets the edge
		// triangles pair strips 1 and 2, and strips 3 and 4, by adding 44.
		int last_page = index;
		angle = max_angle1;
		pos_top1 = right1_copy;
		for(int i = 0; i < COLUMNS; i++) {
			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 0);
			vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 0);
			vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
			pos_top1 += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;		
			float old_angle3 = Mathf.Atan2(right0.z - pos_top1.z, right0.x - pos_top1.x);
			if(old_angle3 > 0.1f) {
				old_angle3 = old_angle3 - Mathf.PI * 2f;
			}
			angle = angle - (angle - old_angle3) * 0.4f;
		}

		uvs[index] = new Vector2(0, 0); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(0, 0);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
		
		uvs[index] = new Vector2(0, 0); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(1, 0);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
		
		angle = max_angle3;
		pos_top1 = center;
		for(int i = 0; i < COLUMNS; i++) {
			topPart[i] = pos_top1;

			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 1 - lerp);
			vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
			uvs[index] = new Vector2(1 - i / (float)COLUMNS, 1 - lerp);
			vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
			pos_top1 += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * PAGE_WIDTH / COLUMNS;		
			float old_angle3 = Mathf.Atan2(max_pos.z - pos_top1.z, max_pos.x - pos_top1.x);
			if(old_angle3 > 0.1f) {
				old_angle3 = old_angle3 - Mathf.PI * 2f;
			}
			angle = angle - (angle - old_angle3) * 0.4f;
		}
		
		topPart[COLUMNS] = pos_top1;

		uvs[index] = new Vector2(0, 1 - lerp); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(0, 1 - lerp);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);
		
		uvs[index] = new Vector2(0, 1 - lerp); 
		vertices[index ++] = new Vector3 (pos_top1.x, PAGE_HEIGHT / 2, pos_top1.z);
		uvs[index] = new Vector2(1, 1 - lerp);
		vertices[index ++] = new Vector3 (pos_top1.x, -PAGE_HEIGHT / 2, pos_top1.z);

		// For each column and each side, two quads join the outer and inner strips along the top
		// edge (even indices) and the bottom edge (odd indices), giving 20 * 24 = 480 entries. The
		// two fore-edge caps built from index 42 add the last 12.
		if (pages_first_time) {	
			int[] round_submesh = new int[492];
			int count = 0;
			for(int i = 0; i < COLUMNS; i++) {
				round_submesh[count ++] = (first_page) + i * 2;
				round_submesh[count ++] = (first_page) + i * 2 + 44;
				round_submesh[count ++] = (first_page) + i * 2 + 2;
				round_submesh[count ++] = (first_page) + i * 2 + 2;
				round_submesh[count ++] = (first_page) + i * 2 + 44;
				round_submesh[count ++] = (first_page) + i * 2 + 44 + 2;
				round_submesh[count ++] = (first_page) + i * 2 + 1;
				round_submesh[count ++] = (first_page) + i * 2 + 2 + 1;
				round_submesh[count ++] = (first_page) + i * 2 + 44 + 1;
				round_submesh[count ++] = (first_page) + i * 2 + 2 + 1;
				round_submesh[count ++] = (first_page) + i * 2 + 44 + 2 + 1;
				round_submesh[count ++] = (first_page) + i * 2 + 44 + 1;

				round_submesh[count ++] = (last_page) + i * 2;
				round_submesh[count ++] = (last_page) + i * 2 + 2;
				round_submesh[count ++] = (last_page) + i * 2 + 44;
				round_submesh[count ++] = (last_page) + i * 2 + 2;
				round_submesh[count ++] = (last_page) + i * 2 + 44 + 2;
				round_submesh[count ++] = (last_page) + i * 2 + 44;
				round_submesh[count ++] = (last_page) + i * 2 + 1;
				round_submesh[count ++] = (last_page) + i * 2 + 44 + 1;
				round_submesh[count ++] = (last_page) + i * 2 + 2 + 1;
				round_submesh[count ++] = (last_page) + i * 2 + 2 + 1;
				round_submesh[count ++] = (last_page) + i * 2 + 44 + 1;
				round_submesh[count ++] = (last_page) + i * 2 + 44 + 2 + 1;
			}
			round_submesh[count ++] = (first_page) + 42;
			round_submesh[count ++] = (first_page) + 42 + 44;
			round_submesh[count ++] = (first_page) + 42 + 1;
			round_submesh[count ++] = (first_page) + 42 + 44;
			round_submesh[count ++] = (first_page) + 42 + 44 + 1;
			round_submesh[count ++] = (first_page) + 42 + 1;
			
			round_submesh[count ++] = (last_page) + 42;
			round_submesh[count ++] = (last_page) + 42 + 1;
			round_submesh[count ++] = (last_page) + 42 + 44;
			round_submesh[count ++] = (last_page) + 42 + 44;
			round_submesh[count ++] = (last_page) + 42 + 1;
			round_submesh[count ++] = (last_page) + 42 + 44 + 1;
			
			submeshes.Add (round_submesh);
		}
		
		// page follows bottomPart (the left stack's inner strip) and flipping_page_page follows
		// topPart (the right one). Each row j copies its column's x and z and spreads y across the
		// page height.
		Vector3[,] page = new Vector3[COLUMNS + 1, ROWS + 1];
		Vector3[,] flipping_page_page = new Vector3[COLUMNS + 1, ROWS + 1];
		int flipping_page_index = index;
		for(int i = 0; i <= COLUMNS; i++) {
			Vector3 p0 = bottomPart[i];
			Vector3 p1 = topPart[i];

			for(int j = 0; j <= ROWS;j++) {
				Vector3 page_p0 = p0;
				Vector3 page_p1 = p1;
				// Flat layout: the grids spread in straight 0.15 steps from the meeting point. The
				// x values are blended back toward the curve by |progress|. On the folding side
				// the factor is multiplied by 20, so the blend is complete by |progress| = 0.05.
				// At progress 0 both factors are 0, so the flat x values stay.
				if(isFlat) {
					page_p0.x = center.x + i * -0.15f;
					page_p1.x = center.x + i * 0.15f;
					if(progress > 0f) {
						page_p0.x = Mathf.Lerp(page_p0.x, p0.x, Mathf.Abs(progress * COLUMNS));
						page_p1.x = Mathf.Lerp(page_p1.x, p1.x, Mathf.Abs(progress));
					}
					if(progress < 0f) {
						page_p0.x = Mathf.Lerp(page_p0.x, p0.x, Mathf.Abs(progress));
						page_p1.x = Mathf.Lerp(page_p1.x, p1.x, Mathf.Abs(progress * COLUMNS));
					}
					if(progress == 0f) {
						page_p0.x = Mathf.Lerp(page_p0.x, p0.x, Mathf.Abs(progress * 15f));
						page_p1.x = Mathf.Lerp(page_p1.x, p1.x, Mathf.Abs(progress * 15f));
					}
					// With the cover open on an inner page, nothing rises above z = -0.3, the same
					// depth the folded board reached in the cover stage.
					if(progress == 0f && book.currentPage != 0 && book.currentPage != (book.pages.Length )-2) {
						if(page_p0.z>-COVER_THICKNESS * 10f)  {
							page_p0.z = -COVER_THICKNESS * 10f;	
						}
						if(page_p1.z>-COVER_THICKNESS * 10f) {
							page_p1.z =-COVER_THICKNESS * 10f;
						}
					}

					// A scene page at rest uses the curved shape unchanged.
					if(book.pages[book.currentPage].isScene && pages_progress == 1f) {
						page_p0.x = p0.x;
						page_p0.z = p0.z;
						
						page_p1.x = p1.x;
						page_p1.z = p1.z;
					}

					// During a turn the flat pages start at z = -0.3. Each case below then blends
					// part of the way back toward the curve, using pages_progress or its
					// complement depending on whether the cover pages (index 0 and Length - 2) or
					// scene pages are involved.
					if(pages_progress > 0f && pages_progress < 1f) {
						
						page_p0.z = -COVER_THICKNESS * 10f;
						page_p1.z = -COVER_THICKNESS * 10f;
						
						if(book.flip_target_page >= 0 && book.flip_target_page < book.pages.Length) {
						
							//if the user is flipping next page and we are in the cover, 
							if((book.currentPage == 0 && book.flip_target_page != (book.pages.Length )-2) || (book.currentPage == (book.pages.Length )-2 && book.flip_target_page != 0)) {

								page_p0.z = Mathf.Lerp(page_p0.z, p0.z, 1f - pages_progress);
								page_p1.z = Mathf.Lerp(page_p1.z, p1.z, 1f - pages_progress);
							}

							if(book.flip_target_page == 0 || book.flip_target_page == (book.pages.Length )-2) {
	
								if(book.currentPage == (book.pages.Length )-2 || book.currentPage == 0) {

									page_p1.z = p1.z;
									page_p0.z = p0.z;
								}
								page_p0.z = Mathf.Lerp(page_p0.z, p0.z, pages_progress);
								page_p1.z = Mathf.Lerp(page_p1.z, p1.z, pages_progress);
							}
							if(book.pages[book.flip_target_page].isScene) {
								page_p0.x = Mathf.Lerp(page_p0.x, p0.x, pages_progress);
								page_p0.z = Mathf.Lerp(page_p0.z, p0.z, pages_progress);

								page_p1.x = Mathf.Lerp(page_p1.x, p1.x, pages_progress);
								page_p1.z = Mathf.Lerp(page_p1.z, p1.z, pages_progress);
							}
							//it means user is between two pages previous was a scene page and we are loading a new page
							//just make the off set towards the new page and not the previous one
							if(book.pages[book.currentPage].isScene && !book.pages[book.flip_target_page].isScene) {
								page_p0.x = Mathf.Lerp(page_p0.x, p0.x, 1f - pages_progress);
								page_p0.z = Mathf.Lerp(page_p0.z, p0.z, 1f - pages_progress);
								
								page_p1.x = Mathf.Lerp(page_p1.x, p1.x, 1f - pages_progress);
								page_p1.z = Mathf.Lerp(page_p1.z, p1.z, 1f - pages_progress);
							}
						}
					}
				}
				// Row j sits at y = 4.5 * j / 20 - 2.25, so rows are 0.225 apart.
				page[i, j] = new Vector3 (page_p0.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT / 2, page_p0.z);
				flipping_page_page[i, j] = new Vector3 (page_p1.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT / 2, page_p1.z);
				
				// The second grid's u runs the opposite way, because it faces the other side.
				uvs[index] = new Vector2(1 - i / (float)COLUMNS, j / (float)ROWS);
				uvs[index + ALL_ROWS] = new Vector2(i / (float)COLUMNS, j / (float)ROWS);

				vertices[index] = page[i,j];
				vertices[index + ALL_ROWS] = flipping_page_page[i,j];
				index ++;
			}
		}

		// Skips past the second grid, which was written in step with the first at offset ALL_ROWS.
		index += ALL_ROWS;
		if(pages_first_time) {
			int[] page_submesh = new int[COLUMNS * ROWS * 6];
			int[] flipping_page_submesh = new int[page_submesh.Length];
			int page_submesh_count = 0;
			int flipping_page_submesh_count = 0;
			for(int i = 0; i <= COLUMNS; i++) {
				for(int j = 0; j <= ROWS; j++) {
					if(i < COLUMNS && j < ROWS) {
						// Vertices were stored as base + i * (ROWS + 1) + j, but these triangles
						// read base + i + j * (COLUMNS + 1). The two agree on the 21 by 21 lattice
						// only because COLUMNS equals ROWS. This list indexes the second grid
						// (topPart); the one below indexes the first (bottomPart).
						page_submesh[page_submesh_count ++] = flipping_page_index + ALL_ROWS + i + j * (COLUMNS + 1);
						page_submesh[page_submesh_count ++] = flipping_page_index + ALL_ROWS + (i + 1) + j * (COLUMNS + 1);
						page_submesh[page_submesh_count ++] = flipping_page_index + ALL_ROWS + (i + 1) + (j + 1) * (COLUMNS + 1);
						page_submesh[page_submesh_count ++] = flipping_page_index + ALL_ROWS + i + j * (COLUMNS + 1);
						page_submesh[page_submesh_count ++] = flipping_page_index + ALL_ROWS + (i + 1) + (j + 1) * (COLUMNS + 1);
						page_submesh[page_submesh_count ++] = flipping_page_index + ALL_ROWS + i + (j + 1) * (COLUMNS + 1);


						flipping_page_submesh[flipping_page_submesh_count ++] = flipping_page_index + i + j * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = flipping_page_index + (i + 1) + (j + 1) * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = flipping_page_index + (i + 1) + j * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = flipping_page_index + i + j * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = flipping_page_index + i + (j + 1) * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = flipping_page_index + (i + 1) + (j + 1) * (COLUMNS + 1);
					}
				}
			}

			// Final submesh order is edges (0), first grid (1), second grid (2), matching
			// pages_m[0], [1] and [2].
			submeshes.Add(flipping_page_submesh);
			submeshes.Add(page_submesh);
		}
		// Page UVs are reassigned on every pass because the strip v values depend on
		// book_progress.
		if(pages_first_time) {
			pages_mesh.Clear ();
			pages_mesh.vertices = vertices;
			pages_mesh.uv = uvs;
			pages_mesh.subMeshCount = submeshes.Count;
			for (int i = 0; i < submeshes.Count; ++ i) {
				pages_mesh.SetTriangles (submeshes[i], i);
			}
			pages_mesh.RecalculateNormals ();
		}
		else {
			pages_mesh.vertices = vertices;
			pages_mesh.uv = uvs;
			pages_mesh.RecalculateNormals();

		}

		// Shows the current page's left and right textures on whichever left and right materials
		// were chosen above.
		SetTex(book.pages[book.currentPage], pages_m[1], pages_m[2]);
		
		bool flipping_page_enabled = pages_progress != 0 && pages_progress != 1;
		shadow.renderer.enabled = flipping_page_enabled;
		flipping_page_renderer.enabled = flipping_page_enabled;
		// On the first pass this also runs at rest, so the turning-page mesh gets its triangles
		// even before any turn.
		if (flipping_page_enabled || pages_first_time) {
			// Rebuilds page and flipping_page_page with the same rules as the first grid pass. The
			// fold overwrites one of them in place through new_page, while the other keeps its
			// resting shape for the final blend.
			for(int i = 0; i <= COLUMNS; i++) {
				Vector3 p0 = bottomPart[i];
				Vector3 p1 = topPart[i];
				
				for(int j = 0; j <= ROWS;j++) {
					Vector3 page_p0 = p0;
					Vector3 page_p1 = p1;
					if(isFlat) {
						page_p0.x = center.x + i * -0.15f;
						page_p1.x = center.x + i * 0.15f;
						if(progress > 0f) {
							page_p0.x = Mathf.Lerp(page_p0.x, p0.x, Mathf.Abs(progress * COLUMNS));
							page_p1.x = Mathf.Lerp(page_p1.x, p1.x, Mathf.Abs(progress));
						}
						if(progress < 0f) {
							page_p0.x = Mathf.Lerp(page_p0.x, p0.x, Mathf.Abs(progress));
							page_p1.x = Mathf.Lerp(page_p1.x, p1.x, Mathf.Abs(progress * COLUMNS));
						}
						if(progress == 0f) {
							page_p0.x = Mathf.Lerp(page_p0.x, p0.x, Mathf.Abs(progress * 15f));
							page_p1.x = Mathf.Lerp(page_p1.x, p1.x, Mathf.Abs(progress * 15f));
						}
						if(progress == 0f && book.currentPage != 0 && book.currentPage != (book.pages.Length )-2) {
							if(page_p0.z>-COVER_THICKNESS * 10f)  {
								page_p0.z = -COVER_THICKNESS * 10f;	
							}
							if(page_p1.z>-COVER_THICKNESS * 10f) {
								page_p1.z =-COVER_THICKNESS * 10f;
							}
						}
						
						if(book.pages[book.currentPage].isScene && pages_progress == 1f) {
							page_p0.x = p0.x;
							page_p0.z = p0.z;
							
							page_p1.x = p1.x;
							page_p1.z = p1.z;
						}
						
						if(pages_progress > 0f && pages_progress < 1f) {
							
							page_p0.z = -COVER_THICKNESS * 10f;
							page_p1.z = -COVER_THICKNESS * 10f;
							
							if(book.flip_target_page >= 0 && book.flip_target_page < book.pages.Length) {
								
								//if the user is flipping next page and we are in the cover, 
								if((book.currentPage == 0 && book.flip_target_page != (book.pages.Length )-2) || (book.currentPage == (book.pages.Length )-2 && book.flip_target_page != 0)) {
									
									page_p0.z = Mathf.Lerp(page_p0.z, p0.z, 1f - pages_progress);
									page_p1.z = Mathf.Lerp(page_p1.z, p1.z, 1f - pages_progress);
								}
								
								if(book.flip_target_page == 0 || book.flip_target_page == (book.pages.Length )-2) {
									
									if(book.currentPage == (book.pages.Length )-2 || book.currentPage == 0) {
										
										page_p1.z = p1.z;
										page_p0.z = p0.z;
									}
									page_p0.z = Mathf.Lerp(page_p0.z, p0.z, pages_progress);
									page_p1.z = Mathf.Lerp(page_p1.z, p1.z, pages_progress);
								}
								if(book.pages[book.flip_target_page].isScene) {
									page_p0.x = Mathf.Lerp(page_p0.x, p0.x, pages_progress);
									page_p0.z = Mathf.Lerp(page_p0.z, p0.z, pages_progress);
									
									page_p1.x = Mathf.Lerp(page_p1.x, p1.x, pages_progress);
									page_p1.z = Mathf.Lerp(page_p1.z, p1.z, pages_progress);
								}
								//it means user is between two pages previous was a scene page and we are loading a new page
								//just make the off set towards the new page and not the previous one
								if(book.pages[book.currentPage].isScene && !book.pages[book.flip_target_page].isScene) {
									page_p0.x = Mathf.Lerp(page_p0.x, p0.x, 1f - pages_progress);
									page_p0.z = Mathf.Lerp(page_p0.z, p0.z, 1f - pages_progress);
									
									page_p1.x = Mathf.Lerp(page_p1.x, p1.x, 1f - pages_progress);
									page_p1.z = Mathf.Lerp(page_p1.z, p1.z, 1f - pages_progress);
								}
							}
						}
					}
					page[i, j] = new Vector3 (page_p0.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT / 2, page_p0.z);
					flipping_page_page[i, j] = new Vector3 (page_p1.x, PAGE_HEIGHT * j / ROWS - PAGE_HEIGHT / 2, page_p1.z);
				}
			}
			Vector3[,] new_page;
			float start_angle;
			Vector3 p_start, dir2, up1;
			Vector3 center_;
			// Right to left: the right-hand grid is folded. The current page's right side goes on
			// the front slot, and the target page's left side goes on the back.
			if (flip_side == FlipSide.right2left) {
				SetTex(book.pages[book.currentPage], null, flipping_page_m[1]);
				SetTex(book.pages[book.flip_target_page], flipping_page_m[0], flipping_page_enabled ? pages_m[2] : null);
				new_page = flipping_page_page;
				// lerp2 = 1 - pages_progress, so a turn starting at 0 has lerp2 = 1. For example,
				// at pages_progress 0.5 with flip_angle 20: start_angle = Lerp(180, 20, 0.2) = 148
				// and p_start.x = Lerp(-3, 3.5, 0.5) = 0.25.
				float lerp2 = 1.0f - Mathf.Clamp01(pages_progress);
				start_angle = Mathf.Lerp(180f, flip_angle, lerp2 - COVER_MIN_RAD);
				float cos_angle = Mathf.Cos(start_angle * Mathf.Deg2Rad);
				float sin_angle = Mathf.Sin(start_angle * Mathf.Deg2Rad);
				p_start = new Vector3(Mathf.Lerp(-3, 3.5f, lerp2), -PAGE_HEIGHT / 2, -2);
				// dir2 is the unit direction of the fold line in the page's xy plane, tilted by
				// start_angle from the y axis. up1 is its unit normal.
				dir2 = new Vector3(sin_angle, cos_angle, 0);
				up1 = new Vector3(cos_angle, -sin_angle, 0);
				center_ = p_start + dir2;
				
				float mult = 1f;
				// The two line points are ordered by x. mult flips the sign back, so D keeps the
				// same sign on the same side of the line either way.
				if(p_start.x < center_.x) {
					Vector3 t = p_start;
					p_start = center_;
					center_ = t;
					mult = -1;
				}
				
				// Line through p_start and center_ written as Px + Qy + R = 0. Because |dir2| = 1,
				// D below is the signed distance from the line.
				float P = p_start.y - center_.y;
				float Q = center_.x - p_start.x;
				float R = p_start.x * center_.y - center_.x * p_start.y;
				// Radius of the cylinder the page wraps around, taken from the outer edge depth.
				// For example, both grids at z -0.3 give OZ = 1.3.
				float OZ = Mathf.Lerp(1.0f - page[COLUMNS, 0].z, 1.0f - new_page[COLUMNS, 0].z, lerp2);
				for(int lala = 0; lala <= ROWS; lala++) {
					Vector3 cp = Vector3.zero;
					for(int i = 0; i <= COLUMNS; i++) {
						float D = mult * (P * new_page[i,lala].x + Q * new_page[i,lala].y + R);
						// Points on the near side of the fold (D < 0) are skipped completely. They
						// keep their resting position and get neither the row shift nor the blend.
						if(D < 0) {
							continue;
						}
						// Arc angle for a wrap of length D around radius OZ. Up to 180°, the point
						// lies on the half cylinder.
						float deg = Mathf.Rad2Deg * D / OZ;
						// Projects the point back onto the fold line and drops it to the cylinder
						// axis, OZ deeper in z.
						Vector3 p = up1 * D + new_page[i, lala] - new Vector3(0, 0, OZ);
						Vector3 backup_p = Vector3.zero;
						// Column 0 is the spine edge. Its folded offset is stored in cp and added
						// to the later columns of the row, and column 0 itself is put back, so the
						// page stays attached at the spine.
						if(i == 0) {
							backup_p = new_page[i,lala];
						}
						if(deg < 180f) {
							Quaternion rot0 = Quaternion.AngleAxis(-deg - 180, dir2);
							new_page[i,lala] = p + rot0 * new Vector3(0, 0, -1) * OZ;
						}
						else {
							// Past half a turn, the page continues flat on the far side for the
							// remaining length D - π·OZ.
							Quaternion rot0 = Quaternion.AngleAxis(0, dir2);
							new_page[i,lala] = p + rot0 * new Vector3(0, 0, -1) * OZ + (D - Mathf.PI * OZ) * up1;
						}
						new_page[i,lala] += cp;
						if(i == 0) {
							cp = backup_p - new_page[i,lala];
							new_page[i,lala] = backup_p;
						}
						
						// Vector3.Lerp clamps, so the folded shape is used fully while lerp2 ≥
						// 0.25 and blends into the left grid as the turn finishes at lerp2 = 0.
						new_page[i,lala] = Vector3.Lerp(page[i,lala], new_page[i,lala], lerp2 * 4);
					}
				}
				// flip_page_angle reads new_page[COLUMNS, COLUMNS] as the top row, which again
				// relies on COLUMNS equaling ROWS.
				flip_page_corner_center = new_page[COLUMNS, ROWS / 2]; 
				flip_page_angle = Mathf.Rad2Deg * Mathf.Atan2(new_page[COLUMNS, 0].y-new_page[COLUMNS, COLUMNS].y, new_page[COLUMNS, 0].x-new_page[COLUMNS, COLUMNS].x) + 90f;
				// Horizontal extent of the turned page's top row from column 2 outward, seeded
				// with two middle-row values. It sizes and centres the shadow.
				float min_shadow_x = new_page[2, ROWS / 2].x;
				float max_shadow_x = new_page[COLUMNS, ROWS / 2].x;
				for(int i = 2; i <= COLUMNS; i++) {
					if(new_page[i, COLUMNS].x < min_shadow_x) {
						min_shadow_x = new_page[i, COLUMNS].x;
					}
					if(new_page[i, COLUMNS].x > max_shadow_x) {
						max_shadow_x = new_page[i, COLUMNS].x;
					}
				}
				// Example at pages_progress 0.5: shadow_scale = 1 * 0.25 + 1 = 1.25, the y offset
				// is Lerp(0, -0.03, 0.4) = -0.012, and the rotation is Lerp(-180, -148, 0.6) =
				// -160.8°. At pages_progress 0 or 1 the scale term is 1.
				float shadow_scale = (1f - Mathf.Abs((1f - lerp2 - 0.5f) * 2f)) * Mathf.Lerp(0f, 0.5f, 1f - lerp2) + 1; 
				shadow.localScale = new Vector3(0.42f * Mathf.Clamp01(shadow_scale * (max_shadow_x - min_shadow_x) / 3f), 0.65f, 1f);
				Vector3 shadowPos = shadow.localPosition;
				shadowPos.x = shadow_scale * (max_shadow_x + min_shadow_x) / 2f;
				shadowPos.y = Mathf.Lerp (0, -0.03f, (1f - lerp2 - COVER_MIN_RAD) * 2);
				shadow.localPosition = shadowPos;
				shadow.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-180f, -start_angle, (1f - lerp2 - COVER_MIN_RAD)*3));
			}
			else {
				// Left to right mirrors the branch above: the left-hand grid is folded, lerp2 =
				// pages_progress, the fold line starts at x -3.5, the tilt heads toward 360 -
				// flip_angle, and the points skipped are those with D > 0.
				SetTex(book.pages[book.currentPage], flipping_page_m[0], null);
				SetTex(book.pages[book.flip_target_page], flipping_page_enabled ? pages_m[1] : null, flipping_page_m[1]);
				new_page = page;
				float lerp2 = Mathf.Clamp01(pages_progress);
				start_angle = Mathf.Lerp (180f, 180f - (flip_angle - 180),  1f - lerp2 - COVER_MIN_RAD);
				float cos_angle = Mathf.Cos(start_angle * Mathf.Deg2Rad);
				float sin_angle = Mathf.Sin(start_angle * Mathf.Deg2Rad);
				p_start = new Vector3(Mathf.Lerp (-3.5f, 3f, lerp2), -PAGE_HEIGHT / 2, -2);
				dir2 = new Vector3(sin_angle, cos_angle, 0);
				up1 = new Vector3(cos_angle, -sin_angle, 0);
				center_ = p_start + dir2;
				
				float mult = 1f;
				if(p_start.x < center_.x) {
					Vector3 t = p_start;
					p_start = center_;
					center_ = t;
					mult = -1;
				}
				
				float P = p_start.y - center_.y;
				float Q = center_.x - p_start.x;
				float R = p_start.x * center_.y - center_.x * p_start.y;
				float OZ = Mathf.Lerp(1.0f - flipping_page_page[COLUMNS, 0].z, 1.0f - new_page[COLUMNS, 0].z, 1.0f - lerp2);
				for(int lala = 0; lala <= ROWS; lala++) {
					Vector3 cp = Vector3.zero;
					for(int i = 0; i <= COLUMNS; i++) {
						float D = mult * (P * new_page[i,lala].x + Q * new_page[i,lala].y + R);
						if(D > 0) {
							continue;
						}
						float deg = Mathf.Rad2Deg * D / OZ;
						Vector3 p = up1 * D + new_page[i, lala] - new Vector3(0, 0, OZ);
						Vector3 backup_p = Vector3.zero;
						if(i == 0) {
							backup_p = new_page[i,lala];
						}
						if(deg > -180f) {
							Quaternion rot0 = Quaternion.AngleAxis(-deg - 180, dir2);
							new_page[i,lala] = p + rot0 * new Vector3(0, 0, -1) * OZ;
						}
						else {
							Quaternion rot0 = Quaternion.AngleAxis(0, dir2);
							new_page[i,lala] = p + rot0 * new Vector3(0, 0, -1) * OZ + (D + Mathf.PI * OZ) * up1;
						}
						new_page[i,lala] += cp;
						if(i == 0) {
							cp = backup_p - new_page[i,lala];
							new_page[i,lala] = backup_p;
						}
						
						// Blends from the right grid's resting shape, complete once pages_progress
						// ≤ 0.75.
						new_page[i,lala] = Vector3.Lerp(flipping_page_page[i,lala], new_page[i,lala], (1f - lerp2) * 4);
					}
				}
				flip_page_corner_center = new_page[COLUMNS, ROWS / 2]; 
				flip_page_angle = Mathf.Rad2Deg * Mathf.Atan2(new_page[COLUMNS, 0].y-new_page[COLUMNS, COLUMNS].y, new_page[COLUMNS, 0].x-new_page[COLUMNS, COLUMNS].x) + 90f;
				float min_shadow_x = new_page[2, ROWS / 2].x;
				float max_shadow_x = new_page[COLUMNS, ROWS / 2].x;
				for(int i = 2; i <= COLUMNS; i++) {
					if(new_page[i, COLUMNS].x < min_shadow_x) {
						min_shadow_x = new_page[i, COLUMNS].x;
					}
					if(new_page[i, COLUMNS].x > max_shadow_x) {
						max_shadow_x = new_page[i, COLUMNS].x;
					}
				}
				float shadow_scale = (1f - Mathf.Abs((lerp2 - 0.5f) * 2f)) * Mathf.Lerp(0f, 0.5f, lerp2) + 1; 
				shadow.localScale = new Vector3(0.42f * Mathf.Clamp01(shadow_scale * (max_shadow_x - min_shadow_x) / 3f), 0.65f, 1f);
				Vector3 pos2 = shadowTransform.localPosition;
				pos2.x = shadow_scale * (max_shadow_x + min_shadow_x) / 2f;
				pos2.y = Mathf.Lerp (0, -0.03f, (1f - lerp2 - COVER_MIN_RAD) * 2);
				shadowTransform.localPosition = pos2;
				shadowTransform.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-180f, -start_angle, (lerp2 - COVER_MIN_RAD)*3));
			}
			
			// Two copies of the folded grid, 441 vertices each. The second copy's u is mirrored
			// and its triangles are wound the other way, so each side of the turning page shows
			// its own texture.
			Vector3[] flipping_page_vertices = new Vector3[(COLUMNS + 1) * (ROWS + 1) * 2];
			Vector2[] flipping_page_uvs = new Vector2[flipping_page_vertices.Length];
			int[] pages_submesh = new int[COLUMNS * ROWS * 6];
			int[] flipping_page_submesh = new int[COLUMNS * ROWS * 6];
			int pages_submesh_count = 0;
			int flipping_page_submesh_count = 0;
			int counter = 0;
			for(int i = 0; i <= COLUMNS; i++) {
				for(int j = 0; j <= ROWS; j++) {
					flipping_page_uvs[counter] = new Vector2(i / (float)COLUMNS, j / (float)ROWS);
					flipping_page_vertices[counter] = new_page[i,j];
					flipping_page_uvs[counter + ALL_ROWS] = new Vector2(1 - i / (float)COLUMNS, j / (float)ROWS);
					flipping_page_vertices[counter + ALL_ROWS] = new_page[i,j];
					
					counter ++;
					
					// The front copy becomes submesh 1 (flipping_page_m[1]) and the back copy
					// submesh 0 (flipping_page_m[0]). Both index lists are rebuilt on every pass
					// but are handed to the mesh only on the first.
					if(i < COLUMNS && j < ROWS) {
						pages_submesh[pages_submesh_count ++] = i + j * (COLUMNS + 1);
						pages_submesh[pages_submesh_count ++] = (i + 1) + j * (COLUMNS + 1);
						pages_submesh[pages_submesh_count ++] = (i + 1) + (j + 1) * (COLUMNS + 1);
						pages_submesh[pages_submesh_count ++] = i + j * (COLUMNS + 1);
						pages_submesh[pages_submesh_count ++] = (i + 1) + (j + 1) * (COLUMNS + 1);
						pages_submesh[pages_submesh_count ++] = (i) + (j + 1) * (COLUMNS + 1);
						
						
						flipping_page_submesh[flipping_page_submesh_count ++] = ALL_ROWS + i + j * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = ALL_ROWS + (i + 1) + (j + 1) * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = ALL_ROWS + (i + 1) + j * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = ALL_ROWS + i + j * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = ALL_ROWS + i + (j + 1) * (COLUMNS + 1);
						flipping_page_submesh[flipping_page_submesh_count ++] = ALL_ROWS + (i + 1) + (j + 1) * (COLUMNS + 1);
					}
				}
			}
			if(pages_first_time) {
				flipping_page_mesh.Clear ();
				flipping_page_mesh.vertices = flipping_page_vertices;
				flipping_page_mesh.uv = flipping_page_uvs;
				flipping_page_mesh.subMeshCount = 2;
				flipping_page_mesh.SetTriangles (flipping_page_submesh, 0);
				flipping_page_mesh.SetTriangles (pages_submesh, 1);
				flipping_page_mesh.RecalculateNormals ();
			}
			else {
				flipping_page_mesh.vertices = flipping_page_vertices;
				flipping_page_mesh.RecalculateNormals();
				
			}
		}
		
		//colliders of the left and right pages, only when no page is being flipped
		if (pages_progress == 0 || pages_progress == 1) {
			// 21 top/bottom pairs along the left inner strip give 20 quads (120 indices). The
			// two-argument Vector3 has z = 0, so only y is offset by half the page height.
			vertices = new Vector3[(COLUMNS + 1) * 2];
			int[] left_submesh = new int[COLUMNS * 2 * 3];
			
			index = 0;
			int submesh_counter = 0;
			for(int i = 0; i <= COLUMNS; i++) {
				if(i != COLUMNS) {
					left_submesh[submesh_counter ++] = index;
					left_submesh[submesh_counter ++] = index + 1;
					left_submesh[submesh_counter ++] = index + 2;
					left_submesh[submesh_counter ++] = index + 2;
					left_submesh[submesh_counter ++] = index + 1;
					left_submesh[submesh_counter ++] = index + 3;
				}
				vertices[index ++] = bottomPart[i] + new Vector3(0f, PAGE_HEIGHT / 2);
				vertices[index ++] = bottomPart[i] - new Vector3(0f, PAGE_HEIGHT / 2);
			}
			left_page_mesh.vertices = vertices;
			left_page_mesh.triangles = left_submesh;
			// Clearing sharedMesh before reassigning the same Mesh is the usual way to make a
			// MeshCollider rebuild from vertices that changed.
			left_page_collider.sharedMesh = null;
			left_page_collider.sharedMesh = left_page_mesh;

			int[] right_submesh = new int[COLUMNS * 2 * 3];
			
			index = 0;
			submesh_counter = 0;
			for(int i = 0; i <= COLUMNS; i++) {
				if(i != COLUMNS) {
					right_submesh[submesh_counter ++] = index;
					right_submesh[submesh_counter ++] = index + 2;
					right_submesh[submesh_counter ++] = index + 1;
					right_submesh[submesh_counter ++] = index + 2;
					right_submesh[submesh_counter ++] = index + 3;
					right_submesh[submesh_counter ++] = index + 1;
				}
				// Reuses the vertex array for the right inner strip, with the winding reversed
				// relative to the left collider.
				vertices[index ++] = topPart[i] + new Vector3(0f, PAGE_HEIGHT / 2);
				vertices[index ++] = topPart[i] - new Vector3(0f, PAGE_HEIGHT / 2);
			}
			right_page_mesh.vertices = vertices;
			right_page_mesh.triangles = right_submesh;
			right_page_collider.sharedMesh = null;
			right_page_collider.sharedMesh = right_page_mesh;
		}
		
		flipping_page_renderer.sharedMaterials = flipping_page_m;
		pages_renderer.sharedMaterials = pages_m;

		// bottomPart[0] and topPart[0] are both the meeting point, so it counts twice in this
		// mean.
		book_center = (bottomPart[COLUMNS] + bottomPart[0] + topPart[0] + topPart[COLUMNS]) / 4f;

		// Cleared only after a full page pass, so a change made by other code is honoured exactly
		// once.
		pages_first_time = false;
		changed = false;
	}
	
	/**
	 * set the textures to both sides of current or next page
	 */
	private void SetTex (Page page, Material leftMaterial, Material rightMaterial) {
		
		// For each non-null material: if its name was mapped to a different Page (by Equals), that
		// entry is dropped, and when no other material name still maps to the old page, that
		// side's textures (and its contents textures) are unloaded. The material is then mapped to
		// page and given page's texture. A null material leaves that side untouched.
		Page tmp = null;
		if (leftMaterial != null) {
			
			if (texturesPages.ContainsKey(leftMaterial.name)) {
				tmp = texturesPages[leftMaterial.name];
			}
		    if (tmp != null && !page.Equals(tmp)) {
				texturesPages.Remove(leftMaterial.name);
				if (!texturesPages.ContainsValue(tmp)) {
					tmp.unloadLeftTextures();
					if(tmp.isLeftContents) {
						tmp.leftContents.unloadTextures();
					}
				}
			}
			
			// The secondary and tertiary alpha layers are always hidden with a zero scale. The
			// main alpha layer is set by SetContentTex, or hidden when the page has no contents on
			// this side.
			texturesPages[leftMaterial.name] = page;
			
			leftMaterial.mainTexture = page.getLeftTexture();
			leftMaterial.SetTextureScale("_ActiveAlphaTexSecond", Vector2.zero);
			leftMaterial.SetTextureScale("_ActiveAlphaTexThird",  Vector2.zero);

			if(page.leftContents != null) {
				SetContentTex(page.leftContents, leftMaterial);
			}
			else {
				leftMaterial.SetTextureScale("_ActiveAlphaTex", Vector2.zero);
			}
		}
		// Same steps as the left side, using the right-side texture, unload methods and contents.
		if (rightMaterial != null) {
			//has a different page and it is different from the current one
			if (texturesPages.ContainsKey(rightMaterial.name)) {
				tmp = texturesPages[rightMaterial.name];
			}
			
			if (tmp != null && !page.Equals(tmp)) {
				texturesPages.Remove(rightMaterial.name);
				if (!texturesPages.ContainsValue(tmp)) {
					tmp.unloadRightTextures();
					if(tmp.isRightContents) {
						tmp.rightContents.unloadTextures();
					}
				}
			}
			texturesPages[rightMaterial.name] = page;
			
			rightMaterial.mainTexture = page.getRightTexture();
			rightMaterial.SetTextureScale("_ActiveAlphaTexSecond", Vector2.zero);
			rightMaterial.SetTextureScale("_ActiveAlphaTexThird", Vector2.zero);
			
			if(page.rightContents != null) {
				SetContentTex(page.rightContents, rightMaterial);
			}
			else {
				rightMaterial.SetTextureScale("_ActiveAlphaTex", Vector2.zero);
			}
		}
	}

	/// <summary>
	/// Puts the contents texture on _ActiveTex and stretches _ActiveAlphaTex so it covers only the
	/// active row. A negative activeIndex hides it with a zero scale.
	/// </summary>
	private void SetContentTex (Contents contents, Material contentsMaterial) {

		contentsMaterial.SetTexture("_ActiveTex", contents.getTexture());


		if (contents.activeIndex < 0) {
			contentsMaterial.SetTextureScale("_ActiveAlphaTex", Vector2.zero);
		} 
		else {
			int contents_height = contents.height;
			Contents.Cell row = contents.getRowAtIndex(contents.activeIndex);
			// The scale maps the row's height to the full alpha texture. Example: height 1000, row
			// top 200 and height 100 give scale 10 and offset -10 * 700 / 1000 = -7, so the alpha
			// texture covers v 0.7 to 0.8. That is pixels 200 to 300 counted from the top.
			float scale_multiplier = (float)contents_height / row.height;
			contentsMaterial.SetTextureScale("_ActiveAlphaTex", new Vector2(1, scale_multiplier));
			contentsMaterial.SetTextureOffset ("_ActiveAlphaTex", new Vector2(0, -scale_multiplier * (contents_height - (row.top + row.height)) / contents_height));
		}
	}
}
