/*
 * Builds and keeps up to date a Unity mesh that draws 2D polylines, or a four-vertex quad per
 * point, on a GameObject of its own. A constructor stores the point parts and calls Init. Init
 * creates the GameObject with a MeshFilter, a MeshRenderer and the renderer's material instance,
 * applies the settings, and calls BuildMesh, which picks one of four builders by line type. Each
 * line builder makes two passes: it counts vertices and indices per point using BreakLine on the
 * neighbouring points, then fills the arrays in the same order. Every vertex sits on its point,
 * the normals carry offset directions, and the width goes only to the material. The Set methods
 * rewrite the cached arrays in place and rely on the last build's layout, so the point count must
 * not change; Rebuild or SetPoints rebuilds when it does.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// LineWork
/// </summary>
public class LineWork
{
	/// <summary>
	/// Chooses the builder in BuildMesh and the per-point vertex count in VertexCount: Points gives
	/// Quads topology, SimpleLines and WeldedLines give Lines topology, and RoundedLines gives
	/// triangles.
	/// </summary>
	public enum LineType { Points, SimpleLines, WeldedLines, RoundedLines }
	
	/// <summary>
	/// One array per separate polyline. Builders treat a part whose first and last points are equal
	/// as a closed loop and take neighbours across the seam. Per-point arrays passed to the Set
	/// methods follow the order of these parts concatenated.
	/// </summary>
	public Vector2[][] pointParts;	
	
	private LineType    s_type;
    private int			s_end_index;
	private int			s_start_index;
	private float		s_alpha         = 1.0f;  
    /// <summary>
    /// Offset added to 3000 to form the render queue by the depth and material setters.
    /// </summary>
    private int         s_depth;	
    private bool        s_active;	
	private Vector3     s_position;
	/// <summary>
	/// Created in Init and set to null in Destroy; every property setter checks it, so setters do
	/// nothing before Init or after Destroy.
	/// </summary>
	private GameObject	s_gameObject;
	private Transform	s_parent;
	private Mesh        s_mesh;
	private MeshFilter  s_meshFilter;
	private string      s_name;		
	/// <summary>
	/// Holds the renderer's own material instance rather than the asset passed in, so the SetFloat
	/// and SetColor calls here reach only this line's renderer.
	/// </summary>
	private Material    s_material;
	/// <summary>
	/// Divisor that turns segment length into distance along u; the uvScale setter rescales u
	/// values already built.
	/// </summary>
	private float       s_uvScale       = 1f;
	private float       s_width         = 1f;
	/// <summary>
	/// Set by BuildMesh after a non-empty build and never cleared; the in-place update methods
	/// refuse to run until it is set.
	/// </summary>
	private bool		s_isSetup;	
    private Color       s_color = Color.white;
    /// <summary>
    /// Per-vertex colours kept parallel to s_vertices. Builders fill it with white but clear the
    /// mesh's colour channel, so it only reaches the mesh through SetVertexColor or
    /// SetVertexColors.
    /// </summary>
    private Color[]     s_colors;
	
	/// <summary>
	/// Cached results of the last build, rewritten in place by the Set methods and then reassigned
	/// to the mesh. How many vertices each point owns depends on the line type and the break tests.
	/// </summary>
	private Vector3[]	s_vertices;
	private Vector2[]	s_uvStuff;
	private Vector3[]	s_normals;
	private int[]		s_indices;
	
	/// <summary>
	/// Total number of points over all parts; incoming arrays are compared against it to choose
	/// between an in-place update and a rebuild.
	/// </summary>
	private int         s_pointCount;
	private int         s_vertexCount;
	private int         s_indexCount;
	/// <summary>
	/// Angle in degrees: a point whose incoming and outgoing segment normals differ by more than
	/// this counts as a break. At 0 any real turn breaks and only straight runs stay joined.
	/// </summary>
	private float       s_breakAngle = 0f;

	/// <summary>
	/// Break flag per point, written by the line builders' counting pass and indexed by the point's
	/// position within its part.
	/// </summary>
	private bool[]      s_breaks;	
	
	/********************************************************/
	///                 [ Contructors ]						   
	/********************************************************/	
	
	public LineWork (string name, Vector2[] points, Color color, Material material, float width, float breakAngle, LineType type = LineType.WeldedLines)
	{
		// Wraps the single polyline as the only part, so every method can walk pointParts the same
		// way.
		pointParts      = new Vector2[][] {points};		
		s_pointCount    = points.Length;
		Init (name, color, material, width, breakAngle, type);
	}
	
	/// <summary>
	/// Builds a Points mesh with width 1 and break angle 0.
	/// </summary>
	public LineWork (string name, Vector2[] points, Color color, Material material) : this(name, points, color, material, 1f, 0f, LineType.Points) {}
	
	public LineWork (string name, Vector2[][] pointParts, Color color, Material material, float width, float breakAngle, LineType type = LineType.WeldedLines)
	{					
		// Stores the caller's jagged array by reference, so later edits to those arrays are read
		// by the next rebuild or update that walks pointParts.
		this.pointParts    = pointParts;
        s_pointCount       = 0;
		foreach(Vector2[] points in this.pointParts)
		    s_pointCount    += points.Length;		
		
		Init (name, color, material, width, breakAngle, type);
	}
	
	/********************************************************/
	///                 [ Properties ]						   
	/********************************************************/
    public string	name
    {
        get{return s_name;}
        // Renames the GameObject and the mesh together; unlike the other setters it runs even when
        // the value is unchanged.
        set{            
			if(s_gameObject != null)
            {
                s_name                      = value;
                s_gameObject.name           = value;        
                s_mesh.name                 = value;

            }
        }
    }

    public bool		active
    {
        get{return s_active;}
        set{
			if(s_gameObject != null)
            {
                s_active                    = value;
                s_gameObject.SetActive      (s_active);		                
            }
        }
    }

	public Material	material
    {
        get{return s_material;}
        // Renderer.material returns an instance, so the field is read back from the renderer
        // instead of keeping the assigned asset. Width, colour and render queue are then set again
        // because they were stored on the old instance.
        set{
            if(s_gameObject != null && s_material != value)
            {				    
			    s_gameObject.GetComponent<Renderer>().material     = value;                   
                s_material                                  = s_gameObject.GetComponent<Renderer>().material;  
                s_material.SetFloat("_Width", s_width);      
                s_material.SetColor("_Color", s_color);
                // 3000 is Unity's Transparent queue and depth shifts it: depth 5 gives 3005, which
                // is drawn after lines with lower depth.
                s_material.renderQueue                      = 3000 + s_depth;	
            }
        }
    }
	
	public float	width
    {
        get{ return s_width; }
        set{
            // Width is stored only in the material's _Width property, so a new width needs no
            // rebuild. Because s_width starts at 1, a width of 1 passed to Init is skipped and the
            // material keeps its own _Width.
            if(s_gameObject != null && s_width != value )
            { 				
				s_width                    = value;
                s_material.SetFloat("_Width", s_width);
            }
        }
    }
	
	public float	breakAngle
    {
        get{ return s_breakAngle; }
        set{
            // Only stores the angle. The built mesh keeps its old breaks until a rebuild, but
            // VertexCount, SetRange and the builders read the new value at once.
            if(s_gameObject != null && s_breakAngle != value)
            { 				
				s_breakAngle                    = value;								
            }
        }
    }
	
    public Color	color
    {
        get{return s_color;}
        set{
            // Also drops the mesh's vertex colours, which undoes SetVertexColor(s) and leaves only
            // the material's _Color. Because s_color starts white, Init given white leaves _Color
            // as the material already had it.
            if(s_gameObject != null && s_color != value)
            {			
                s_color                             = value;	
				if(s_material.HasProperty("_Color"))
                	s_material.SetColor("_Color", s_color);	
				s_mesh.colors = null;
            }
        }
    }
	
	public GameObject 	gameObject
	{
		get{ return s_gameObject;}
	}
	
	public Transform	parent
	{
		get{ return s_parent;}
		set{ 
			// Goes through Transform.parent, which keeps the object's world position.
			if(s_gameObject != null && s_parent != value)
            {
                s_parent                    = value;
                s_gameObject.transform.parent = s_parent;
            }
		}
	}
	
	public Vector3		position
	{
		get{ return s_position;}
		set{ 
			if(s_gameObject != null && s_position != value)
            {
                s_position                   = value;
             
                s_gameObject.transform.position = s_position;
            }
		}
	}		

    public int  depth
    {
        get{return s_depth;}
        set{
            // Changes only the material's render queue; the mesh data is untouched.
            if(s_gameObject != null && s_depth != value)
            {
                s_depth                     = value;
                s_material.renderQueue      = 3000 + s_depth;
            }
        }
    }
	
	public float	uvScale
    {
        get{return s_uvScale;}
        set{
            if(s_gameObject != null && s_uvScale != value)
            {				
                // The old scale is kept so u values can be rescaled without a rebuild. Example: u
                // = 3 built at scale 1 becomes 1 + 2 * 1 / 2 = 2 at scale 2, the same value a
                // rebuild at scale 2 would give.
                float lastScale             = s_uvScale;
                s_uvScale                   = value;
			    for(int i = 0; i < s_uvStuff.Length; i ++)
			    {	// a line's u is 1 + its length so far / uvScale (0 at welded joins, 0 or 1 on points)
					if(s_uvStuff[i].x >= 1f)
						s_uvStuff[i].x = 1f + (s_uvStuff[i].x - 1f) * lastScale / s_uvScale;
			    }           
			    s_mesh.uv = s_uvStuff;
            }
        }
    }

    public float	alpha
    {
        get{return s_alpha;}
        set{
            // The value is stored even when the material has no _Alpha property, in which case
            // nothing visible changes.
            if(s_gameObject != null && s_alpha != value)
            {				
                s_alpha                    = value;
			    if(s_material.HasProperty("_Alpha"))
                	s_material.SetFloat("_Alpha", s_alpha);
            }
        }
    }
	
	public int	pointCount
	{
		get{ return s_pointCount;}
		// Empty on purpose of the code path: the count changes only through the constructors,
		// Rebuild and SetPoints.
		set{ }
	}
	
	/********************************************************/
	///                 [ Functions ]						   
	/********************************************************/
	
	public void Init(string name, Color color, Material material, float width, float breakAngle, LineType type)
	{	
		// The type must be set before BuildMesh chooses a builder by it.
		s_type                      = type;		
		s_gameObject                = new GameObject(name);			
		s_mesh                      = new Mesh();
		
		MeshFilter 	meshFilter		= s_gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
		// Assigned as sharedMesh, so the filter uses this exact Mesh object, the same one the
		// builders write to.
		meshFilter.sharedMesh       = s_mesh;
		
		MeshRenderer 	renderer	= s_gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
		renderer.material           = material;	
		
		// Read back from the renderer so the field holds the per-renderer instance that Destroy
		// later removes.
		s_material                  = renderer.material;			
		
        // These go through the property setters, which act only because s_gameObject now exists.
        // The break angle must be in place before BuildMesh, because every builder's break tests
        // read it.
        this.name                   = name;
        this.color                  = color;
		this.width                  = width;
		this.breakAngle             = breakAngle;				

		BuildMesh();
	}	
	
	public void BuildMesh()
	{		
		// With no points nothing is built and s_isSetup keeps its previous value, so a new empty
		// line rejects the in-place updates until a non-empty build.
		if(s_pointCount > 0)
		{
			switch(s_type)
			{
			    case LineType.Points:
                    BuildPointsMesh();
					break;
			    case LineType.SimpleLines:
                    BuildSimpleLinesMesh();
					break;
			    case LineType.WeldedLines:
                    BuildWeldedLinesMesh();
					break;
				case LineType.RoundedLines:
					BuildRoundedLines();
					break;
			}
			s_isSetup = true;
		}
	}
	
	/// <summary>
	/// Gives every point a quad of four vertices at the point, with corner normals (-1,-1), (-1,1),
	/// (1,1), (1,-1) and matching UV corners, indexed in order as Quads; 3 points give 12 vertices
	/// and indices 0 to 11. SetRotation(s) and SetPoints rely on this four-per-point order.
	/// </summary>
	public void BuildPointsMesh()
	{		
		s_vertexCount           = s_pointCount * 4;	
		s_indexCount            = s_pointCount * 4;	
		
		s_vertices              = new Vector3[s_vertexCount];
		s_normals               = new Vector3[s_vertexCount];
		s_uvStuff               = new Vector2[s_vertexCount];
        s_colors                = new Color[s_vertexCount];
		s_indices               = new int[s_indexCount];

        Vector2 point;
		int v = 0;
		int t = 0;
		foreach(Vector2[] points in pointParts)
		{			
			for(int p = 0; p < points.Length; p++)
			{ 
				point = points[p];
												
				s_vertices[v]   = point;
				s_normals[v]    = new Vector2(-1f, -1f);				
				s_uvStuff[v]    = new Vector2(0f, 0f);
				s_colors[v]     = Color.white;
				s_indices[t++] = v++;
				
				s_vertices[v]   = point;
				s_normals[v]    = new Vector2(-1f, 1f);
				s_uvStuff[v]    = new Vector2(0f, 1f);
				s_colors[v]     = Color.white;
				s_indices[t++] = v++;
				
				s_vertices[v]   = point;
				s_normals[v]    = new Vector2(1f, 1f);
				s_uvStuff[v]    = new Vector2(1f, 1f);
				s_colors[v]     = Color.white;
				s_indices[t++] = v++;
				
				s_vertices[v]   = point;
				s_normals[v]    = new Vector2(1f, -1f);
				s_uvStuff[v]    = new Vector2(1f, 0f);
				s_colors[v]     = Color.white;
				s_indices[t++] = v++;		
			}	
		}		
		
		// When shrinking, the indices are swapped first so the old index list never points past
		// the shorter vertex array; when growing, the vertices go first so the new indices find
		// their targets. Unity rejects indices that refer to vertices the mesh lacks. The other
		// builders follow the same rule.
		if(s_mesh.vertexCount > s_vertexCount)
		{
			s_mesh.SetIndices   (s_indices, MeshTopology.Quads, 0);
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
		}else{
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
			s_mesh.SetIndices   (s_indices, MeshTopology.Quads, 0);
		}
        // The colour channel is cleared right after assignment, so the mesh has no vertex colours
        // until SetVertexColor or SetVertexColors assigns s_colors.
        s_mesh.colors           = null;
		s_mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// The counting pass allows 4 vertices and 6 indices at a break, 2 and 2 otherwise, plus 2
	/// indices per part. The fill pass writes in exactly that order, so both passes must choose p0
	/// and p2 the same way.
	/// </summary>
	public void BuildSimpleLinesMesh()
	{	
		s_breaks        = new bool[s_pointCount];
		
		s_indexCount    = s_vertexCount = 0;
		Vector2 p0,p1, p2;
		foreach(Vector2[] points in pointParts)
		{
			// A closed part (first equals last, more than two points) starts by looking back to
			// its second-to-last point, so the seam is mitred like any other joint. Otherwise p0
			// is the start point itself, the incoming segment is empty, and CalcNorml falls back
			// to the outgoing segment.
			p0 = (points[0] == points[points.Length - 1]) && points.Length > 2 ? points[points.Length - 2] : points[0];			
			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				// The last point of a closed part looks ahead to points[1] across the seam. An
				// open end repeats itself, which makes the outgoing segment empty, so BreakLine
				// returns false there.
				p2	= p < points.Length - 1 && points.Length > 2	? points[p + 1] :  
					  points[p] == points[0]                        ? points[1]     :
                      					                              points[p];					
				
                
				if(BreakLine(p0, p1, p2, s_breakAngle))
				{
					s_breaks[p] = true;
					s_vertexCount += 4;
					s_indexCount += 6;
				}else{
					s_breaks[p] = false;
					s_vertexCount += 2;
					s_indexCount += 2;
				}
				
				p0 = p1;
			}		
		
			s_indexCount += 2;
		}
				
		s_vertices          = new Vector3[s_vertexCount];
		s_normals           = new Vector3[s_vertexCount];
		s_uvStuff           = new Vector2[s_vertexCount];		
        s_colors            = new Color[s_vertexCount];
		s_indices           = new int   [s_indexCount];
		
		Vector3 norml, normlJoin1, normlJoin2;
		
		int v = 0;
		int t = 0;
		// u starts at 1 and grows by each segment length divided by s_uvScale, and carries on
		// across parts. For example, open points (0,0), (2,0), (2,3) at scale 1 give u = 1, 3, 6;
		// the first point adds 0 because its p0 is itself.
		float uvCount = 1f;
		foreach(Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1]) ? points[points.Length - 2] : points[0];			
			// The leading index repeats the part's first vertex. Lines topology reads indices in
			// pairs, so this offset makes each pair join one point's second vertex to the next
			// point's first, and the trailing index closes the last pair. Three unbroken points
			// give 0,0,1,2,3,4,5,5, paired as (0,0), (1,2), (3,4), (5,5).
			s_indices[t++] = v;

			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	? points[p + 1] :  
					  points[p] == points[0]? points[1]     :
                      					      points[p];					
				
				if(BreakLine(p0, p1, p2, s_breakAngle))
				{                   
					// At a break the first vertex pair carries the incoming segment's own normal
					// and the second pair the outgoing one, so the arriving and leaving lines keep
					// their own normals instead of a shared miter. The indices k, k+1, k+1, k+2,
					// k+2, k+3 pair the middle vertices with themselves.
					norml = CalcNorml(p0, p1);
					normlJoin1 = CalcNorml(p0, p1, p2);
					normlJoin2 = CalcNorml(p1, p2);
					
					uvCount += Vector2.Distance(p1, p0) / s_uvScale;
                    //Set Colours
					s_vertices[v]   = p1;    s_normals[v]    = norml;     s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++]  = v++;					
					
					s_vertices[v]   = p1;    s_normals[v] = -norml;    s_uvStuff[v]    = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++]  = v++;
					s_indices[t++]  = v - 1; s_indices[t++] = v;
					s_vertices[v]   = p1;    s_normals[v] = normlJoin2;     s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++]  = v++;
					
					s_vertices[v]   = p1;    s_normals[v] = -normlJoin2;   s_uvStuff[v] = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++]  = v++;

				}else{
					// An unbroken joint shares the miter from CalcNorml, positive on the first
					// vertex and negated on the second.
					normlJoin1 = CalcNorml(p0, p1, p2);
                    uvCount += Vector2.Distance(p1, p0) / s_uvScale;
					//Set Colours
					s_vertices[v]   = p1;    s_normals[v] = normlJoin1;     s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++]  = v++;
				
					s_vertices[v]   = p1;    s_normals[v] = -normlJoin1;    s_uvStuff[v]    = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++]  = v++;
				}
				
				p0 = p1;
			}

			s_indices[t++] = v - 1;            
		}
		
		
		if(s_mesh.vertexCount > s_vertexCount)
		{
			s_mesh.SetIndices   (s_indices, MeshTopology.Lines, 0);
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
		}else{
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
			s_mesh.SetIndices   (s_indices, MeshTopology.Lines, 0);
		}
        s_mesh.colors    = null;
		s_mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Uses the same two passes and index pairing as BuildSimpleLinesMesh, with 4 vertices and 4
	/// indices per point (6 and 6 at a break) plus 2 indices per part. At unbroken joints the z of
	/// the normal holds the dot value computed below.
	/// </summary>
	public void BuildWeldedLinesMesh()
	{	
		Vector2 p0,p1, p2;
		Vector3 norml, normlJoin1, normlJoin2;
		float dot = 0;
		s_breaks        = new bool[s_pointCount];
		s_indexCount    = s_vertexCount = 0;
		
		foreach(Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1] && points.Length > 2) ? points[points.Length - 2] : points[0];			
			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	&& points.Length > 2? points[p + 1] :
					  points[p] == points[0]                        ? points[1]     :
                      					                              points[p];
                
				if(BreakLine(p0, p1, p2, s_breakAngle))
				{
					s_breaks[p]     = true;
					s_vertexCount	+= 6;
					s_indexCount	+= 6;
				}else{
					s_breaks[p]     = false;
					s_vertexCount	+= 4;
					s_indexCount	+= 4;		
				}
				
				p0 = p1;
			}		
		
			s_indexCount += 2;
		}

		s_vertices          = new Vector3[s_vertexCount];
		s_normals           = new Vector3[s_vertexCount];
		s_uvStuff           = new Vector2[s_vertexCount];		
        s_colors            = new Color[s_vertexCount];
		s_indices           = new int   [s_indexCount];		
		
		int v = 0;
		int t = 0;
		float uvCount = 1f;
		foreach(Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1]) ? points[points.Length - 2] : points[0];			
			s_indices[t++] = v;

			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	? points[p + 1] :  
					  points[p] == points[0]? points[1]     :
                      					      points[p];					
				
				if(BreakLine(p0, p1, p2, s_breakAngle))
				{						
					norml = CalcNorml(p0, p1);
					normlJoin1 = CalcNorml(p0, p1, p2);
					normlJoin2 = CalcNorml(p1, p2);
					
					// dot measures how far the miter leans along the incoming segment. A straight
					// joint gives 0; the left turn (0,0), (1,0), (1,1) has miter (-1,1) and
					// direction (1,0), so dot = -1.
					dot = Vector2.Dot(normlJoin1, (p1 - p0).normalized);
					
					uvCount += Vector2.Distance(p1, p0) / s_uvScale;

                    //Set Colours
					s_vertices[v] = p1;    s_normals[v] = norml;     s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;					
					
					s_vertices[v] = p1;    s_normals[v] = -norml;    s_uvStuff[v]    = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;
					
					// The two middle vertices of a break have zero normal and zero UV; u = 0 keeps
					// them out of the uvScale rescaling. The pairs (k+1,k+2) and (k+3,k+4) join
					// the arriving end and the leaving start through the bare point.
					s_vertices[v] = p1;    s_normals[v] = Vector2.zero;    s_uvStuff[v]    = Vector3.zero; s_colors[v] = Color.white;                    
					s_indices[t++] = v++;					
					
					s_vertices[v] = p1;    s_normals[v] = Vector2.zero;    s_uvStuff[v]    = Vector3.zero; s_colors[v] = Color.white;                    
					s_indices[t++] = v++;					
					
					s_vertices[v] = p1;    s_normals[v] = normlJoin2; s_uvStuff[v]    = new Vector3(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;
					
					s_vertices[v] = p1;    s_normals[v] = -normlJoin2; s_uvStuff[v] = new Vector3(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;

				}else{										
					norml = CalcNorml(p0, p1);
					normlJoin1 = CalcNorml(p0, p1, p2);
					normlJoin2 = CalcNorml(p1, p2);
					
					dot = Vector2.Dot(normlJoin1, (p1 - p0).normalized);
					
					uvCount += Vector2.Distance(p1, p0) / s_uvScale;

                    //Set Colours
					s_vertices[v] = p1;    s_normals[v] = normlJoin1; s_normals[v].z = dot;   s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;					
					
					s_vertices[v] = p1;    s_normals[v] = -normlJoin1; s_normals[v].z = -dot;   s_uvStuff[v]    = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;
					
					s_vertices[v] = p1;    s_normals[v] = normlJoin1; s_normals[v].z = -dot;   s_uvStuff[v]    = new Vector3(uvCount, 1); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;
					
					s_vertices[v] = p1;    s_normals[v] = -normlJoin1; s_normals[v].z = dot;    s_uvStuff[v] = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					s_indices[t++] = v++;
				}
				
				p0 = p1;
			}

			s_indices[t++] = v - 1;
		    
		}

        
		if(s_mesh.vertexCount > s_vertexCount)
		{
			s_mesh.SetIndices   (s_indices, MeshTopology.Lines, 0);
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
		}else{
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
			s_mesh.SetIndices   (s_indices, MeshTopology.Lines, 0);
		}		
        s_mesh.colors    = null;
		s_mesh.RecalculateBounds();
	}

	/// <summary>
	/// Each point has a leading vertex pair and a trailing vertex pair, and from the second point
	/// of a part on, two triangles join the previous point's trailing pair to this one's leading
	/// pair. Joints turning more than 135 degrees get no fill, joints between s_breakAngle and 135
	/// degrees get two extra vertices and two fill triangles, and the rest share a miter. Parts are
	/// not linked to each other, because no quad is built at p = 0.
	/// </summary>
	public void BuildRoundedLines()
	{	
		Vector2 p0,p1, p2, polNorml, mollJoin1Norml, mollJoin2Norml;
		bool inCorner;
		float dot = 0;
		s_breaks        = new bool[s_pointCount];
		s_indexCount    = s_vertexCount = 0;
		
		foreach(Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1] && points.Length > 2) ? points[points.Length - 2] : points[0];			
			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	&& points.Length > 2? points[p + 1] :
					  points[p] == points[0]                        ? points[1]     :
                      					                              points[p];
                
				// The 135-degree test comes first, so if s_breakAngle is 135 or more the
				// six-vertex corner branch never runs. Index counts match the fill pass: 6 per
				// segment quad when p > 0, and 6 more for a filled corner.
				if(BreakLine(p0, p1, p2, 135f))
				{
					s_breaks[p]     = true;
					s_vertexCount	+= 4;
					if(p > 0)
						s_indexCount += 6;
				}else if(BreakLine(p0, p1, p2, s_breakAngle)){
					s_breaks[p]     = true;
					s_vertexCount	+= 6;
					s_indexCount	+= 6;
					if(p > 0)
						s_indexCount += 6;
				}else{
					s_breaks[p]     = false;
					s_vertexCount	+= 4;
					if(p > 0)
						s_indexCount += 6;
				}
				
				p0 = p1;
			}		
		}			
				
		s_vertices          = new Vector3[s_vertexCount];
		s_normals           = new Vector3[s_vertexCount];
		s_uvStuff           = new Vector2[s_vertexCount];		
        s_colors            = new Color[s_vertexCount];
		s_indices           = new int   [s_indexCount];		
		
		int v = 0;
		int t = 0;
		float uvCount = 1f;
		foreach( Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1]) ? points[points.Length - 2] : points[0];			
			
			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	? points[p + 1] :  
					  points[p] == points[0]? points[1]     :
                      					      points[p];
                
				if(BreakLine(p0, p1, p2, 135f))
				{						
					polNorml = CalcNorml(p0, p1);
					mollJoin1Norml = CalcNorml(p0, p1, p2);
					mollJoin2Norml = CalcNorml(p1, p2);
					
					dot = Vector2.Dot(mollJoin1Norml, (p1 - p0).normalized);
					
					uvCount += Vector2.Distance(p1, p0) / s_uvScale;

                    //Set Colours
					s_vertices[v] = p1;    s_normals[v] = polNorml;     s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					v++;					
					
					s_vertices[v] = p1;    s_normals[v] = -polNorml;    s_uvStuff[v]    = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = mollJoin2Norml; s_uvStuff[v]    = new Vector3(uvCount, 1); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = -mollJoin2Norml; s_uvStuff[v] = new Vector3(uvCount, 0); s_colors[v] = Color.white;                    
					v++;

					if(p > 0)
					{
						// For a point whose vertices start at k, v is now k + 4, so these are (k,
						// k-1, k-2) and (k, k+1, k-1): the quad between the previous point's last
						// two vertices and this point's incoming-normal pair.
						s_indices[t++] = v - 4;  s_indices[t++] = v - 5; s_indices[t++] = v - 6;
						s_indices[t++] = v - 4;  s_indices[t++] = v - 3; s_indices[t++] = v - 5;
					}

				}else if(BreakLine(p0, p1, p2, s_breakAngle)){						
					polNorml = CalcNorml(p0, p1);
					mollJoin1Norml = CalcNorml(p0, p1, p2);
					Vector2 mollJoin1NormlNormal = mollJoin1Norml.normalized;
					mollJoin2Norml = CalcNorml(p1, p2);
					
					// IsInsideCorner is true for a left turn, so inCorner here is true for right
					// turns; it decides which side of the joint carries the segment normals and
					// which carries the miter.
					inCorner = !IsInsideCorner(p0, p1, p2);
					dot = Vector2.Dot(mollJoin1Norml, (p1 - p0).normalized);
					
					uvCount += Vector2.Distance(p1, p0) / s_uvScale;

                    //Set Colours
					s_vertices[v] = p1;    s_normals[v] = inCorner ? polNorml : mollJoin1Norml; s_normals[v].z = inCorner ? 0 : dot;   s_uvStuff[v]    = inCorner ? new Vector2(uvCount, 1) : new Vector2(uvCount, 1f); s_colors[v] = Color.white;                    
					v++;					
					
					s_vertices[v] = p1;    s_normals[v] = inCorner ? -mollJoin1Norml : -polNorml   ; s_normals[v].z = inCorner ? -dot  : 0;   s_uvStuff[v]    = inCorner ? new Vector2(uvCount, 0) : new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = inCorner ? mollJoin1NormlNormal : mollJoin1Norml; s_normals[v].z = 0;   s_uvStuff[v]    = new Vector3(uvCount, 1); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = inCorner ? -mollJoin1Norml : -mollJoin1NormlNormal; s_normals[v].z = 0;    s_uvStuff[v] = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = inCorner ? mollJoin2Norml : mollJoin1Norml; s_normals[v].z = inCorner ? 0 : -dot;   s_uvStuff[v]    = inCorner ? new Vector3(uvCount, 1) : new Vector3(uvCount, 1f); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = inCorner ? -mollJoin1Norml : -mollJoin2Norml; s_normals[v].z = inCorner ? dot : 0;    s_uvStuff[v] = inCorner ? new Vector2(uvCount, 0) : new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					v++;

					if(p > 0)
					{
						// With six vertices, v is k + 6, so this is the same segment quad: (k,
						// k-1, k-2) and (k, k+1, k-1).
						s_indices[t++] = v - 6;  s_indices[t++] = v - 7; s_indices[t++] = v - 8;
						s_indices[t++] = v - 6;  s_indices[t++] = v - 5; s_indices[t++] = v - 7;
					}
						
					if(inCorner == false)
					{
						// Left turn: the outer side holds k+1, k+3 and k+5, and the triangles
						// (k+1, k, k+3) and (k+3, k, k+5) fan from the inner miter vertex k across
						// it.
						s_indices[t++] = v - 5;  s_indices[t++] = v - 6; s_indices[t++] = v - 3;
						s_indices[t++] = v - 3;  s_indices[t++] = v - 6; s_indices[t++] = v - 1;
					
				    }else{						
						// Right turn: the outer side holds k, k+2 and k+4, covered by (k+2, k+1,
						// k) and (k+4, k+5, k+2), which use the inner vertices k+1 and k+5.
						s_indices[t++] = v - 4;  s_indices[t++] = v - 5;  s_indices[t++] = v - 6;
						s_indices[t++] = v - 2;  s_indices[t++] = v - 1;  s_indices[t++] = v - 4;
					}
				}else{										
					polNorml = CalcNorml(p0, p1);
					mollJoin1Norml = CalcNorml(p0, p1, p2);
					Vector2 mollJoin1NormlNormal = mollJoin1Norml.normalized;
					mollJoin2Norml = CalcNorml(p1, p2);
					
					inCorner = !IsInsideCorner(p0, p1, p2);

					dot = Vector2.Dot(mollJoin1Norml, (p1 - p0).normalized);
					
					uvCount += Vector2.Distance(p1, p0) / s_uvScale;

                    //Set Colours
					s_vertices[v] = p1;    s_normals[v] = mollJoin1Norml; s_normals[v].z = dot;   s_uvStuff[v]    = new Vector2(uvCount, 1); s_colors[v] = Color.white;                    
					v++;					
					
					s_vertices[v] = p1;    s_normals[v] = -mollJoin1Norml; s_normals[v].z = -dot;   s_uvStuff[v]    = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = mollJoin1Norml; s_normals[v].z = -dot; s_uvStuff[v]    = new Vector3(uvCount, 1); s_colors[v] = Color.white;                    
					v++;
					
					s_vertices[v] = p1;    s_normals[v] = -mollJoin1Norml; s_normals[v].z = dot;   s_uvStuff[v] = new Vector2(uvCount, 0); s_colors[v] = Color.white;                    
					v++;

					if(p > 0)
					{
						s_indices[t++] = v - 4;  s_indices[t++] = v - 5; s_indices[t++] = v - 6;
						s_indices[t++] = v - 4;  s_indices[t++] = v - 3; s_indices[t++] = v - 5;
					}
				}
				
				p0 = p1;
			}			
		    
		}	
        
		if(s_mesh.vertexCount > s_vertexCount)
		{
			// Triangles are set with the same shrink-or-grow ordering the line builders use for
			// their indices.
			s_mesh.SetTriangles(s_indices, 0);
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
		}else{
			s_mesh.vertices     = s_vertices;
			s_mesh.uv           = s_uvStuff;
			s_mesh.normals      = s_normals;
			s_mesh.colors       = s_colors;
			s_mesh.SetTriangles(s_indices, 0);			
		}		
        s_mesh.colors    = null;
		s_mesh.RecalculateBounds();
	}

	/// <summary>
	/// Always replaces the parts and rebuilds, even when the count is unchanged, unlike the
	/// jagged-array overload.
	/// </summary>
	public void Rebuild(Vector2[] points)
	{	
		pointParts      = new Vector2[][] {points};
        s_pointCount    = points.Length;
		BuildMesh();
	}	
	
	public void Rebuild(Vector2[][] pointParts)
	{
		int pointCount = 0;
		foreach(Vector2[] points in pointParts)
		    pointCount += points.Length;	
		
		// When the totals are equal the old parts and mesh stay and only a message is logged; a
		// different split into parts with the same total also ends here.
		if(pointCount != s_pointCount)
        {
		    s_pointCount = pointCount;
		    this.pointParts = pointParts;
		    BuildMesh();		    
        }else Debug.Log ("LineWorks Rebuild: " + name + " Don't Use Rebuild if number of points is the same. Use Update[Functions]() instead.");
	}
	
	/// <summary>
	/// Wraps the array as a single part and forwards it to the jagged overload.
	/// </summary>
	public void SetLinePoints(Vector2[] points)
	{	
		pointParts = new Vector2[][] {points};		
	    SetLinePoints(pointParts);            
	}
	
	public void SetLinePoints(Vector2[][] pointParts)
	{
		Vector2 p0,p1, p2;
		int v = 0;	
		int ptIdx = 0;
            
		int pointCount = 0;
		
		foreach(Vector2[] points in pointParts)
		    pointCount += points.Length;		
		
		// Moves vertex positions only; normals, UVs and indices stay as the last build made them,
		// so miters and u distances are not updated. Each point writes as many copies as
		// VertexCount reports, which re-derives breaks from the new positions. The writes match
		// the built layout only while every point keeps the break decision it had at build time.
		if(s_isSetup && pointCount == s_pointCount)
		{
		    this.pointParts = pointParts;
            foreach(Vector2[] points in pointParts)
            {
				p0 = (points[0] == points[points.Length - 1]) ? points[points.Length - 2] : points[0];			
				ptIdx = 0;
                for(int p = 0; p < points.Length; p++)
                {
                    p1	= points[p];
                    p2	= p < points.Length - 1	? points[p + 1] :
                          points[p] == points[0]? points[1]     :
                                                  points[p];
					                  

                    // ptIdx restarts for each part and advances with p, so points[ptIdx] is p1.
                    for(int n = VertexCount(p0, p1, p2); n > 0; n--)
					    s_vertices[v++] = points[ptIdx];
					ptIdx++;
					
					p0 = p1;
                }		
            }					
			
			s_mesh.vertices = s_vertices;
            s_mesh.RecalculateBounds();
		}else{
		    Debug.Log ("LineWorks SetPoints: "+name+" Number of points must be the same size. Use Rebuild() to resize.");	
        }
	}
	
    /// <summary>
    /// Set Colour of Verts
    /// </summary>
	public void SetVertexColor(Color color)
	{		
		// The tint is reset to white both in the stored value and in the material's color. A later
		// color set to white is therefore skipped by its equality check and leaves the vertex
		// colours in place.
		s_color = Color.white;		
		
		s_gameObject.GetComponent<Renderer>().material.color = s_color;

        // Every vertex is filled, including the zero-normal middle vertices of welded breaks.
        for (int c = 0; c < s_colors.Length; c++)
        {
			s_colors[c] = color;
        }

        s_mesh.colors = s_colors;
	}
    /// <summary>
    /// Set Colour of Verts
    /// </summary>
	public void SetVertexColors(Color[] colors)
	{	
		Vector2 p0, p1, p2;
		int v = 0;
		int ptIdx = 0;
        s_color = Color.white;
		s_gameObject.GetComponent<Renderer>().material.color = s_color;

        // Expects one colour per point in the concatenated part order; each colour is copied to
        // all vertices of its point, counted as SetLinePoints counts them. On a length mismatch
        // the tint has already been reset to white, but the vertex colours stay as they were.
        if(s_isSetup && colors.Length == s_pointCount)
        { 
            foreach(Vector2[] points in pointParts)
            {
				// The Length > 1 guards let a single-point part use itself as both neighbours
				// instead of indexing past the array.
				p0 = points.Length > 1 && points[0] == points[points.Length - 1] ? points[points.Length - 2] : points[0];			
				for(int p = 0; p < points.Length; p++)
                {
                    p1	= points[p];
                    p2	= points.Length > 1 && p < points.Length - 1 ? points[p + 1] :
                          points.Length > 1 && points[p] == points[0]   ? points[1] :
					                                                      points[p];
                    for(int n = VertexCount(p0, p1, p2); n > 0; n--)
					    s_colors[v++] = colors[ptIdx];
					ptIdx++;
					
					p0 = p1;
                }		
            }					
            s_mesh.colors = s_colors;
        }else{
		    Debug.Log ("LineWorks UpdateLines: " + name + " Number of points must be the same size. Use Rebuild() to resize.");	
        }
	}
	
    /// <summary>
    /// Draw sub index of line so player can hide and transition them
    /// </summary>		
	public void SetRange(int startIndex, int endIndex)
	{
		// Rewrites only the index list, so that just the points startIndex to endIndex (inclusive,
		// in concatenated order) are drawn as Lines. Vertices per point are taken as 4 at a break
		// and 2 otherwise, which is the simple-lines layout.
		int v = 0;
		int t = 0;
        int ptIdx = 0;
        int indexCount = 0;

		Vector2 p0,p1, p2;

		// The first pass only sizes the list: 4 or 2 indices per point in range, plus 2 per part.
		// Its leading writes go into the old s_indices and are replaced in the second pass.
		foreach( Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1]) ? points[points.Length - 2] : points[0];	
			
			s_indices[t++] = v;
			
			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	? points[p + 1] :
					  points[p] == points[0]? points[1]     :
					                          points[p];
				
				
				if(ptIdx >= startIndex && ptIdx <= endIndex)
                {
				    if(BreakLine(p0, p1, p2, s_breakAngle))
				    {
						indexCount +=4;
				    }else{
						indexCount += 2;
				    }
                }
				p0 = p1;
                ptIdx ++;
			}		
		
			indexCount += 2;
		}

        s_indices = new int[indexCount];
        ptIdx = 0;
        t = 0;

		foreach( Vector2[] points in pointParts)
		{
			p0 = (points[0] == points[points.Length - 1]) ? points[points.Length - 2] : points[0];	
			
			s_indices[t++] = v;
			
			for(int p = 0; p < points.Length; p++)
			{
				p1	= points[p];
				p2	= p < points.Length - 1	? points[p + 1] :
					  points[p] == points[0]? points[1]     :
					                          points[p];
				
				
				// Example with four unbroken points and range 1 to 2: point 0 advances v to 2,
				// points 1 and 2 add 2,3,4,5, and the list becomes 2,2,3,4,5,5. The only real
				// pair, (3,4), is the segment between points 1 and 2.
				if(ptIdx >= startIndex && ptIdx <= endIndex)
                {
				    // The part's leading index moves onto the first drawn vertex, which turns the
				    // first pair into a repeat of it, as in the builders.
				    if(ptIdx == startIndex) s_indices[t - 1] = v;
				    if(BreakLine(p0, p1, p2, s_breakAngle))
				    {
				        //Set Indices
					    s_indices[t++] = v++;
					    s_indices[t++] = v++;
					    s_indices[t++] = v++;
					    s_indices[t++] = v++;
				    }else{
				        //Set Indices
					    s_indices[t++] = v++;
					    s_indices[t++] = v++;				
				    }
                }
				else if(ptIdx < startIndex) v += BreakLine(p0, p1, p2, s_breakAngle) ? 4 : 2;
				p0 = p1;
                ptIdx ++;
			}		
		
			s_indices[t++] = v - 1;
		}
		s_mesh.SetIndices(s_indices, MeshTopology.Lines, 0);
    }
    /// <summary>
    /// Set Rotaion of lines, good for ripple waves
    /// </summary>		
	public void SetRotation(float rotation)
	{		
		// Assumes the Points layout of four corner normals per point; each one is turned by
		// -rotation degrees about z. For rotation 90, (-1,-1) maps to (-1,1).
		int idx = 0;

		for(int i = 0; i < pointParts.Length; i++)
		{
			for(int j = 0; j < pointParts[i].Length; j++)
			{
				s_normals[idx * 4]     = Quaternion.Euler(0,0,-rotation) * new Vector2(-1f, -1f);
				s_normals[idx * 4 + 1] = Quaternion.Euler(0,0,-rotation) * new Vector2(-1f, 1f);
				s_normals[idx * 4 + 2] = Quaternion.Euler(0,0,-rotation) * new Vector2(1f, 1f);
				s_normals[idx * 4 + 3] = Quaternion.Euler(0,0,-rotation) * new Vector2(1f, -1f);			
				
				idx++;
			}			
		}
		
		s_mesh.normals = s_normals;
	}

    /// <summary>
    /// Set Rotaions of points
    /// </summary>		
	public void SetRotations(float[] rotations)
	{		
        // Applies one angle per point in concatenated order, as SetRotation does. Only the count
        // is checked, so the four-per-point layout is still assumed.
        if(s_isSetup && rotations.Length == s_pointCount)
        {
		    int idx = 0;
		    for(int i = 0; i < pointParts.Length; i++)
		    {
			    for(int j = 0; j < pointParts[i].Length; j++)
			    {
				    float rotation = rotations[idx];
				    s_normals[idx * 4]     = Quaternion.Euler(0,0,-rotation) * new Vector2(-1f, -1f);
				    s_normals[idx * 4 + 1] = Quaternion.Euler(0,0,-rotation) * new Vector2(-1f, 1f);
				    s_normals[idx * 4 + 2] = Quaternion.Euler(0,0,-rotation) * new Vector2(1f, 1f);
				    s_normals[idx * 4 + 3] = Quaternion.Euler(0,0,-rotation) * new Vector2(1f, -1f);	
				    idx++;
			    }			
		    }		
		    s_mesh.normals = s_normals;
        }else{
		    Debug.Log ("LineWorks: Array Length do not match" + s_vertices.Length + " : " + s_pointCount);
        }
	}
	
	public void SetPoints(Vector2[] points)
	{				
		// Takes one of three routes. Line types with an unchanged count go to SetLinePoints. A
		// Points mesh with an unchanged count has its four vertices per point moved in place.
		// Anything else, including a call before any build, replaces the parts and rebuilds.
		if(s_isSetup && points.Length == s_pointCount && s_type != LineType.Points)
			SetLinePoints(points);
		else if(s_isSetup && points.Length == s_pointCount)
        {			
		    pointParts = new Vector2[][] {points};		
		    int vertIdx = 0;
		    foreach(Vector2[] pointz  in pointParts)
		    {
			    for(int p = 0; p < pointz.Length; p++)
			    {						
				    s_vertices[vertIdx++] = pointz[p];
				    s_vertices[vertIdx++] = pointz[p];
				
				    s_vertices[vertIdx++] = pointz[p];
				    s_vertices[vertIdx++] = pointz[p];			
			    }	
		    }			
		    s_mesh.vertices = s_vertices;
            s_mesh.RecalculateBounds();
        }else{
            s_pointCount = points.Length;		
		    pointParts = new Vector2[][] {points};		
            BuildMesh();
        }
	}
	
	public void Destroy()
	{
		// Destroys the mesh, the material instance and the GameObject at once, with asset
		// destruction allowed for the first two. Setting s_gameObject to null afterwards turns
		// every property setter into a no-op.
		if(s_gameObject.GetComponent<MeshFilter>())
		    GameObject.DestroyImmediate(s_gameObject.GetComponent<MeshFilter>().sharedMesh, true);		
		GameObject.DestroyImmediate(s_material, true);
		GameObject.DestroyImmediate(s_gameObject);
		s_active        = false;
		s_gameObject    = null;
		s_mesh          = null;
		s_material      = null;
	}
	
	/// <summary>
	/// Number of vertices the built mesh holds at point p1
	/// </summary>
	private int VertexCount(Vector2 p0, Vector2 p1, Vector2 p2)
	{
		// Must match the builders' counting passes point by point, or SetLinePoints and
		// SetVertexColors write past or short of each point's vertices.
		switch(s_type)
		{
			case LineType.SimpleLines:
				return BreakLine(p0, p1, p2, s_breakAngle) ? 4 : 2;
			case LineType.WeldedLines:
				return BreakLine(p0, p1, p2, s_breakAngle) ? 6 : 4;
			case LineType.RoundedLines:
				// Rounded joints own 6 vertices only when the turn is above s_breakAngle and at
				// most 135 degrees. With s_breakAngle 45, a 90-degree turn gives 6 and a
				// 150-degree turn gives 4.
				return !BreakLine(p0, p1, p2, 135f) && BreakLine(p0, p1, p2, s_breakAngle) ? 6 : 4;
			default:
				return 4;
		}
	}
	
    /************************************************/
	///              [ Static Functions ]
    /***********************************************/
	
	public static bool BreakLine(Vector2 p0, Vector2 p1, Vector2 p2, float breakThreshold)
	{		
		// Compares the angle between the two segment normals, from 0 to 180 degrees, with the
		// threshold. If either segment has zero length its normal is zero and the point never
		// breaks. The turn (0,0), (1,0), (1,1) is 90 degrees, so it breaks for thresholds below
		// 90.
		Vector2 norml1 = CalcNorml(p0, p1);
		Vector2 norml2 = CalcNorml(p1, p2);		
		
		if(norml1 != Vector2.zero && norml2 != Vector2.zero)
		{
		    float dot = Vector2.Angle(norml1, norml2);			
		
		    return dot > breakThreshold;
		}else{
		    return false;
		}
	}		
	
	
	public static bool IsInsideCorner(Vector2 p0, Vector2 p1, Vector2 p2)
	{	
		// The z of the cross product of the two normals is positive for a left turn. For (0,0),
		// (1,0), (1,1) the normals are (0,1) and (-1,0), giving 0·0 − 1·(−1) = 1.
		Vector3 norml1 = CalcNorml(p0, p1);
        Vector3 norml2 = CalcNorml(p1, p2);
		
		return Vector3.Cross(norml1, norml2).z > 0;
	}
	
	
	public static Vector2 CalcNorml(Vector2 p0, Vector2 p1, Vector2 p2)
	{
		Vector2 n1, n2, r;
		
		if (p0 == p1){ // means no line segment from previous, so lets clamp last
            r = CalcNorml(p1, p2);		
		}else if(p1 == p2){ // and no line segment to next so we must clamp here
            r = CalcNorml(p0, p1);
		}else{
		    n1 = CalcNorml(p0, p1);		
		    n2 = CalcNorml(p1, p2);
			r = (n1 + n2) / 2; // Will produce iregularity where angle is above 90deg
	   		
			r.Normalize();
		
			// Dividing by dot(r, n1) lengthens the unit bisector until its projection onto each
			// segment normal is 1, giving the miter offset. For (0,0), (1,0), (1,1): n1 = (0,1),
			// n2 = (-1,0), the bisector is (-0.707, 0.707), dot is 0.707, and the result is (-1,1)
			// with length √2.
			r *= 1/Vector2.Dot(r, n1);
        }
		return r;        
	}
	
	/// <summary>
	/// Calculates the normal of the line between p0 & p1
	/// </summary>	
	public static Vector2 CalcNorml(Vector2 p0, Vector2 p1)
	{
		// Turns the direction p1 − p0 a quarter turn anticlockwise to get the left-hand normal, so
		// (0,0) to (1,0) gives (0,1). Equal points give zero, because Normalize leaves a near-zero
		// vector at zero; BreakLine and the three-point overload rely on that.
		Vector2 normal = Vector2.zero;
		
		normal.x = p0.y - p1.y;
		normal.y = -(p0.x - p1.x);

		normal.Normalize();
		return normal;
	}
}
