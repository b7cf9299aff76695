/*
 * Represents a placed work area: its position, radius, type index, task limit and id, plus the
 * scene objects that display it. The persistent values live in `SaveState`, which `serialize` and
 * `deserialize` pass through whole. `init` must run before the bounds, perimeter or facing
 * methods, since it creates the marker object they use. The static `createMarker` and
 * `updatePerimeter` build the marker and the perimeter visuals from a type index or type alone,
 * and `updatePerimeter` adds one highlight per terrain location the type reports within the
 * radius.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class WorkArea : SelfSerializable
	{
		/// <summary>
		/// Size of the clickable box around the marker: 1 wide, 5 tall and 1 deep.
		/// </summary>
		public static readonly Vector3 BoundsSize = new Vector3(1.0f, 5.0f, 1.0f);
		/// <summary>
		/// Fields saved and loaded as a unit. Defaults apply until the constructor or `deserialize`
		/// sets them.
		/// </summary>
		private class SaveState
		{
			public Vector3 Position;
			public float Radius;			
			public int WorkAreaTypeIndex;
			public int MaxTasks = 1;
			public int Id = -1;
		}
		private SaveState mSaveState = new SaveState();
		/// <summary>
		/// Created by `init` and cleared by `destroy`. Methods that read its transform need it to
		/// be non-null.
		/// </summary>
		private GameObject mObject = null;
		/// <summary>
		/// Created only while the perimeter is shown.
		/// </summary>
		private GameObject mPerimeterObject = null;
		private const string PerimeterObjectName = "Perimeter";
		private const string TerrainRefObjectName = "TerrainRef";
		
		/// <summary>
		/// Leaves the save-state defaults of `MaxTasks` 1 and `Id` -1 in place, for `deserialize`
		/// to overwrite.
		/// </summary>
		public WorkArea() {}
		
		public WorkArea(Vector3 position, float radius, int workAreaTypeIndex, int id)
		{
			mSaveState.Position = position;
			mSaveState.Radius = radius;
			mSaveState.WorkAreaTypeIndex = workAreaTypeIndex;
			mSaveState.Id = id;
		}
		
		public void init()
		{
			// `createMarker` has already assigned the placard overlay. The block below sets it
			// again and registers the instanced material with `CleanupBehaviour`.
			mObject = createMarker(mSaveState.WorkAreaTypeIndex);
			mObject.transform.position = mSaveState.Position;
			
			GameObject placard = Util.getObjectWithTextTag(mObject, "Placard");
			if(placard != null)
			{
				Renderer renderer = placard.GetComponent<Renderer>();
				renderer.material.mainTexture = getWorkAreaType().getOverlay();
				CleanupBehaviour cb = placard.AddComponent<CleanupBehaviour>();
				cb.addMaterial(renderer.material);
			}
			
			faceCamera();			
		}
		
		public Bounds getBounds()
		{
			Vector3 center = mObject.transform.position;
			// Raises the centre by half the height, 2.5, so the box's base rests at the marker
			// position rather than being centred on it.
			center.y += BoundsSize.y * 0.5f;
			return new Bounds(center, BoundsSize);
		}
		
		public void setPerimeterVisible(bool visible)
		{
			if(mObject != null)
			{
				// Any previous perimeter is removed first, so repeated calls replace the visual
				// instead of stacking copies.
				GameObject.Destroy(mPerimeterObject);
				mPerimeterObject = null;
				
				if(visible)
				{
					mPerimeterObject = new GameObject();
					mPerimeterObject.transform.position = mObject.transform.position;
					mPerimeterObject.name = mObject.name + PerimeterObjectName;
					// Parented alongside the marker rather than under it.
					mPerimeterObject.transform.parent = mObject.transform.parent;
					
					WorkAreaType workAreaType = TaskManager.CurrentInstance.getWorkAreaType(mSaveState.WorkAreaTypeIndex);
					updatePerimeter(workAreaType, mPerimeterObject, mSaveState.Radius, true);
				}
			}
		}
		
		public void destroy()
		{
			GameObject.Destroy(mObject);
			GameObject.Destroy(mPerimeterObject);
			mObject = null;
		}
		
		public WorkAreaType getWorkAreaType()
		{
			return TaskManager.CurrentInstance.getWorkAreaType(mSaveState.WorkAreaTypeIndex);
		}
		
		public int getWorkAreaTypeIndex()
		{
			return mSaveState.WorkAreaTypeIndex;
		}
		
		public Vector3 getPosition()
		{
			return mSaveState.Position;
		}
		
		public float getRadius()
		{
			return mSaveState.Radius;
		}
		
		public int getMaxTasks()
		{
			return mSaveState.MaxTasks;
		}
		
		public void setMaxTasks(int maxTasks)
		{
			mSaveState.MaxTasks = maxTasks;
		}
		
		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mSaveState, serializerState);
		}
		
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}
		
		/// <summary>
		/// Static and needing only a type index, so a marker can be built without a `WorkArea`
		/// instance. The name includes the type name, and the marker is placed on the markers
		/// layer.
		/// </summary>
		public static GameObject createMarker(int workAreaTypeIndex)
		{
			GameObject obj = GameObject.Instantiate(GlobalResources.getModel(GlobalModel.WorkAreaMarker));
			Util.setLayerRecursive(obj, GameConstants.MarkersLayerIndex);
			obj.name = "Marker WorkArea " + TaskManager.CurrentInstance.getWorkAreaType(workAreaTypeIndex).getName();
			obj.transform.parent = TaskManager.CurrentInstance.getWorkAreasGameObject().transform;	// so that entity names don't affect sorting
			GameObject placard = Util.getObjectWithTextTag(obj, "Placard");
			if(placard != null)
			{
				placard.GetComponent<Renderer>().material.mainTexture = TaskManager.CurrentInstance.getWorkAreaType(workAreaTypeIndex).getOverlay();
			}
			return obj;
		}
		
		/// <summary>
		/// Tints every renderer under the given object translucent white when valid or translucent
		/// red when not. It then attaches a circular outline child named "Perimeter" with a
		/// matching colour.
		/// </summary>
		public static void updatePerimeter(WorkAreaType workAreaType, GameObject gameObject, float radius, bool valid)
		{
			Color invalidColor = new Color(1.0f, 0.0f, 0.0f, 0.3f);
			Renderer[] renderers;
			renderers = gameObject.GetComponentsInChildren<Renderer>();
			
			Color fillColor = valid ? new Color(1.0f, 1.0f, 1.0f, 0.3f) : invalidColor;
			for(int i = 0; i < renderers.Length; i++)
			{
				renderers[i].material.color = fillColor;
			}
										
			GameObject outlineObj = Selection.createSelectionObject(gameObject.transform.position, radius, GuiSettings.Instance.SelectionOutlineColor);
			outlineObj.transform.parent = gameObject.transform;
			outlineObj.name = PerimeterObjectName;
	
			renderers = outlineObj.GetComponentsInChildren<Renderer>();
			Color outlineColor = valid ? GuiSettings.Instance.SelectionOutlineColor : invalidColor;
			for(int i = 0; i < renderers.Length; i++)
			{
				renderers[i].material.color = outlineColor;
			}
			
			// Only a valid placement shows task locations. Each highlight is parented to the
			// outline, so it is removed together with it.
			if(valid)
			{			
				// display each location where the work area can produce a task
				TerrainRef[] terrainRefs = workAreaType.getTerrainRefs(gameObject.transform.position, radius);
				if(terrainRefs != null)
				{
					for(int i = 0; i < terrainRefs.Length; i++)
					{
						GameObject selectionObject = createSelectionObject(terrainRefs[i]);
						selectionObject.transform.parent = outlineObj.transform;
						selectionObject.name = TerrainRefObjectName;
					}
				}
			}
		}
		
		/// <summary>
		/// Picks the highlight by the runtime type of the reference. A bank builds its own
		/// selection object, a minable gets an outlined clone, a detail gets an arrow marker, and
		/// anything else gets a circle of its selection radius.
		/// </summary>
		private static GameObject createSelectionObject(TerrainRef terrainRef)
		{
			Color c = GuiSettings.Instance.SelectionOutlineWorkAreaObjects;
			
			BankRef bankRef = terrainRef as BankRef;
			if(bankRef != null)
			{
				return bankRef.getBank().createSelectionObject(c, "Selection Object");
			}
			else
			{
				MinableRef minableRef = terrainRef as MinableRef;
				if(minableRef != null)
				{
					GameObject obj = GameObject.Instantiate(minableRef.getMinable().getGameObject());
					Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
					if(renderers != null)
					{
						// Instantiating the material keeps the colour and width changes off the
						// shared asset. One copy serves every renderer of the clone, and
						// `CleanupBehaviour` tracks it.
						Material mat = GameObject.Instantiate(GlobalResources.getMaterial(GlobalMaterial.SelectionOutline));
						mat.SetColor(ShaderId.SelectionOutlineColor, c);
						mat.SetFloat(ShaderId.SelectionOutlineWidth, GuiSettings.Instance.SelectionOutlineWidth);
						for(int i = 0; i < renderers.Length; i++)
						{
							renderers[i].material = mat;
						}
						CleanupBehaviour cb = obj.AddComponent<CleanupBehaviour>();
						cb.addMaterial(mat);
					}
					return obj;
				}
				else
				{
					DetailRef detailRef = terrainRef as DetailRef;
					if(detailRef != null)
					{
						return Selection.createSelectionArrowMarker(detailRef.getPosition(), c);
					}
					else
					{
						return Selection.createSelectionObject(terrainRef.getPosition(), terrainRef.getSelectionRadius(), c);
					}
				}
			}
		}
		
		/// <summary>
		/// Turns the marker against the camera's flat direction so the placard faces the viewer. A
		/// child named "Perimeter" gets its world position and direction saved beforehand and
		/// restored afterwards, so the outline does not swing with the marker.
		/// </summary>
		public void faceCamera()
		{
			Transform outlineTransform = mObject.transform.Find(PerimeterObjectName);
			
			// save outline position and orientation
			Vector3 oldOutlinePosition = Constants.Vector3Forward;
			// These defaults are only placeholders and are never applied when no outline child
			// exists.
			Vector3 oldOutlineOrientation = Constants.Vector3Forward;
			if(outlineTransform != null)
			{
				oldOutlineOrientation = outlineTransform.gameObject.transform.forward;
				oldOutlinePosition = outlineTransform.gameObject.transform.position;
			}
			
			mObject.transform.forward = -GameCamera.CurrentInstance.getFlatDirection();
		
			// restore outline position
			if(outlineTransform != null)
			{		
				outlineTransform.gameObject.transform.forward = oldOutlineOrientation;
				outlineTransform.gameObject.transform.position = oldOutlinePosition;
			}		
		}
	
		public int getId()
		{
			return mSaveState.Id;
		}
	
		public GameObject getGameObject()
		{
			return mObject;
		}
	}
}
