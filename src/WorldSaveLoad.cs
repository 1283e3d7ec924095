/*
 * Saves and loads world definitions as XML, with each WorldDefinition wrapped in WorldSaveData.
 * Saving stamps the current file version and, outside the editor, rotates the previous file into
 * two backups. It then writes to the target path, falling back to a ".alternate" file when the
 * target cannot be opened. Loading reads a disk file or a TextAsset from Resources and parses it
 * with XmlSerializer. It can then run a post-load pass that builds object prefabs, resolves sky
 * and ground materials, merges static pattern objects into combined templates when no editor is
 * present, finalizes templates, computes pattern metadata and sets fullyLoaded. PostLoadWorldScene
 * is a separate path that takes the prefabs, by index, from an OptimizedScene object already in
 * the scene.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Serializable through two routes: ISerializable stores the definition under the key "world_def",
/// while XmlSerializer uses the public field and the parameterless constructor.
/// </summary>
[Serializable]
public class WorldSaveData : ISerializable
{
    public WorldDefinition worldDef;

	/// <summary>
	/// Needed by XmlSerializer, which can only create types that have a parameterless constructor.
	/// </summary>
	public WorldSaveData()
	{

	}

	/// <summary>
	/// Reads back the same "world_def" key that GetObjectData writes; renaming the key on one side
	/// only would break round-tripping.
	/// </summary>
	public WorldSaveData(SerializationInfo info, StreamingContext ctxt)
	{
        worldDef = (WorldDefinition)info.GetValue("world_def", typeof(WorldDefinition));
    }

	//Serialization function
	public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
	{
        info.AddValue("world_def", worldDef);
	}
}

public class WorldSaveLoad
{
	public WorldSaveLoad()
	{

	}

	/// <summary>
	/// Builds directory/filenameNoExt.xml, for example "Worlds" plus "a" gives "Worlds/a.xml". The
	/// result is whatever SaveXMLToUserWorldDir returns.
	/// </summary>
	public static bool SaveToFile(string filenameNoExt, string directory, WorldSaveData data)
	{
        string filenameNoExtPath = Path.Combine(directory, filenameNoExt);

        // Changes the caller's in-memory definition as well as the file, so both carry
        // WORLD_FILE_VERSION after a save.
        data.worldDef.worldDefVersion = WorldDefinition.WORLD_FILE_VERSION;

		return SaveXMLToUserWorldDir(data, filenameNoExtPath + ".xml");
	}

    /// <summary>
    /// Stamps the version the same way as a file save, then passes the name and data to
    /// Platform.SaveToCloud and returns its result.
    /// </summary>
    static bool SaveToSteamCloud(string filenameNoExt, WorldSaveData data)
    {
        //run versioning independently of whether or not we are in editor mode and writing to a file, because the
        //runtime data should still be right for verioning to be consistent

        data.worldDef.worldDefVersion = WorldDefinition.WORLD_FILE_VERSION;

        return Platform.SaveToCloud(filenameNoExt, data);
    }

    /// <summary>
    /// Returns null when the file is missing, the resource is missing or of the wrong type, or
    /// parsing fails. With fullyLoad false the parsed data is returned without PostLoadWorldDef, so
    /// no prefabs are built and this method does not set fullyLoaded.
    /// </summary>
    public static WorldSaveData LoadFromFile(string filename, bool editorMode, string directory, bool fullyLoad = true)
    {
        Stream xmlStream = null;

        // Contains is a substring test, so any directory whose path includes
        // USER_DEFAULT_WORLD_DIR, subfolders included, is read from disk. In the editor, disk is
        // always used.
        if (Application.isEditor || directory.Contains(GameState.USER_DEFAULT_WORLD_DIR))
        {
            string path = Path.Combine(directory, filename + ".xml");
            if (File.Exists(path))
                xmlStream = File.OpenRead(path);
            else
            {
                Debug.LogError("Couldn't find world file: " + path);
                return null;
            }
        }
        else
        {
            Debug.Log(filename);

            Debug.Log("Loading resource...");
            // In this branch the directory is not used to find the file, only in the error log.
            // The name is resolved under the Resources folder "Worlds/".
            UnityEngine.Object resource = Resources.Load("Worlds/" + filename);

            if (!resource)
            {
                Debug.LogError("Couldn't load resource: " + filename + " (directory: " + directory + ")");
                return null;
            }

            // This is an exact type comparison, so an asset of a type derived from TextAsset would
            // be rejected too.
            if (resource.GetType() != typeof(TextAsset))
            {
                Debug.LogError("Problem loading world file because asset was wrong type: " + resource.GetType());
                return null;
            }

            TextAsset xml = (TextAsset)resource;
            // Wrapping the bytes in a MemoryStream lets both sources go through the same stream
            // parser.
            xmlStream = new MemoryStream(xml.bytes);
        }

        WorldSaveData loadedData = null;
        if (xmlStream != null)
        {
            loadedData = ParseXMLFromStream(xmlStream);
            // ParseXMLFromStream catches its own parse exceptions, so the stream is closed here
            // whether or not parsing succeeded.
            xmlStream.Close();

            if (loadedData != null && fullyLoad)
            {
                // LoadFromFile uses the older post-load pass, which neither reparents prefabs nor
                // removes other scene objects.
                PostLoadWorldDef(loadedData.worldDef, editorMode);
            }

            if (loadedData == null)
                Debug.LogError("Couldn't load xml: " + filename);
        }
        else
        {
            Debug.LogError("Couldnt' load world: " + filename);
        }

        return loadedData;
    }

    /// <summary>
    /// Prefab i from the scene is assigned to definition i, so the counts must match exactly. For
    /// example, 12 prefabs fit 12 definitions, but 11 prefabs return null and leave every
    /// definition's prefab untouched. Sky and ground materials are resolved before the prefab
    /// checks, so they stay set even when the method returns null.
    /// </summary>
    public static WorldDefinition PostLoadWorldScene(WorldDefinition world)
    {
        //total creation time
        float startB = Time.realtimeSinceStartup;

        OptimizedScene scene = UnityEngine.Object.FindObjectOfType<OptimizedScene>();

        if (!scene)
        {
            Debug.LogWarning("No Optimized Scene object found");
            return null;
        }

        PostLoadMaterialRef(world.skyMaterial);
        PostLoadMaterialRef(world.groundMaterial);

        if (scene.spawnablePrefabs == null)
        {
            Debug.LogError("Scene data had no prefab links!");
            return null;
        }

        if (scene.spawnablePrefabs.Length == world.ObjectDefinitions.Count)
        {
            for (int i = 0; i < world.ObjectDefinitions.Count; i++)
            {
                world.ObjectDefinitions[i].prefab = scene.spawnablePrefabs[i];
            }
        }
        else
        {
            Debug.LogError("Scene prefabs count " + scene.spawnablePrefabs.Length + " mismatched world: " + world.ObjectDefinitions.Count);
            return null;
        }

        // Copies isDynamic and complexity from each prefab's script and links children before the
        // templates get their class index, radius and play-mode setup.
        FinalizeObjectDefinitions_SceneLoading(world);
        FinalizeSpawnPrefabs(world);

        SpawnPatternUtils.CalculatePatternMetadata(world.patterns, world);

        world.fullyLoaded = true;

        float loadTime = Time.realtimeSinceStartup - startB;

        return world;
    }

    //Chunk2 version: Called when loading a worldDef
    public static void PostLoadWorldDef_OptimizingPass(WorldDefinition world, Transform parent, bool editorMode = false)
    {
        //create blocks
        if (world.patterns.mPatterns.Count == 0)
            world.patterns.mPatterns.Add(new ChunkSpawnPattern());

        // Runs the same steps as PostLoadWorldDef, but also parents every built prefab under
        // parent and then destroys every other GameObject in the scene. An empty pattern list
        // first gets one empty ChunkSpawnPattern so the later passes have a pattern to work on.
        Debug.Log("Loading world def " + world.worldName + " with editorMode=" + editorMode);
        for (int i = 0; i < world.ObjectDefinitions.Count; i++)
        {
            string guid = world.ObjectDefinitions[i].id;

            // Only definitions that have a non-empty id and no prefab yet are constructed, so
            // definitions that already hold a prefab are left as they are. A failed construction
            // is logged and the loop continues.
            if (guid != null && guid != string.Empty && world.ObjectDefinitions[i].prefab == null)
            {
                GameObject worldPrefab = world.ConstructSpawnObjectPrefab(world.ObjectDefinitions[i], i, editorMode);
                if (!worldPrefab)
                    Debug.LogError("Couldn't spawn prefab for object index " + i + " name: " + world.ObjectDefinitions[i].id);
            }
        }

        PostLoadMaterialRef(world.skyMaterial);
        PostLoadMaterialRef(world.groundMaterial);

        // Combining runs only when no editor instance exists. In the editor, the pattern objects
        // stay as separate entries.
        if (GameState.Instance().editor == null)
        {
            OptimizeSpawnPatternObjs(world);
        }

        for (int i = 0; i < world.ObjectDefinitions.Count; i++)
        {
            // A definition whose id was empty, or whose construction failed, has no prefab to keep.
            if (world.ObjectDefinitions[i].prefab)
                world.ObjectDefinitions[i].prefab.transform.parent = parent;
        }

        //destroy all non chunkspawn templates. on full world load, we create many level pattern templates
        //  and need to destroy those.        
        GameObject[] sceneObjects = UnityEngine.Object.FindObjectsOfType<GameObject>();
        // Reparenting happens first, so prefabs and the combined pattern templates sit under
        // parent and survive this sweep.
        foreach (GameObject go in sceneObjects)
        {
            // Destroying a root also destroys its children, which are still in the array. Unity's
            // overloaded null test skips those already-destroyed entries.
            if (go != null && go != parent.gameObject && !go.transform.IsChildOf(parent))
                UnityEngine.Object.DestroyImmediate(go);
        }

        FinalizeSpawnPrefabs(world);

        SpawnPatternUtils.CalculatePatternMetadata(world.patterns,world);

        world.fullyLoaded = true;
    }

    //old worlds: probably shouldn't support this
    public static void PostLoadWorldDef(WorldDefinition world, bool editorMode=false)
    {
        //create blocks
        if (world.patterns.mPatterns.Count == 0)
            world.patterns.mPatterns.Add(new ChunkSpawnPattern());

        // Builds prefabs, resolves materials, optionally combines pattern meshes, finalizes
        // templates and computes metadata, leaving every prefab where it was created.
        Debug.Log("Loading world def " + world.worldName + " with editorMode=" + editorMode);
        for (int i = 0; i < world.ObjectDefinitions.Count; i++)
        {
            string guid = world.ObjectDefinitions[i].id;

            if (guid != null && guid != string.Empty && world.ObjectDefinitions[i].prefab == null)
            {
                GameObject worldPrefab = world.ConstructSpawnObjectPrefab(world.ObjectDefinitions[i], i, editorMode);
                if (!worldPrefab)
                    Debug.LogError("Couldn't spawn prefab for object index " + i + " name: " + world.ObjectDefinitions[i].id);
            }
        }

        PostLoadMaterialRef(world.skyMaterial);
        PostLoadMaterialRef(world.groundMaterial);

        if (GameState.Instance().editor == null)
        {
            OptimizeSpawnPatternObjs(world);
        }

        FinalizeSpawnPrefabs(world);

        SpawnPatternUtils.CalculatePatternMetadata(world.patterns,world);

        world.fullyLoaded = true;
    }

    /// <summary>
    /// For each pattern, copies of prefabs whose definition has combineChildren set and is not
    /// dynamic are placed at their grid position plus offset under one root. Those entries are then
    /// removed from the pattern. If anything was copied, the root becomes a new definition. For
    /// example, pattern 3 with 10 entries, 4 of them combinable, ends with 7 entries: the 6 left
    /// plus the new template inserted at index 0 under id "PatternTemplate_3".
    /// </summary>
    static void OptimizeSpawnPatternObjs(WorldDefinition worldDef)
    {
        // One list is reused for all patterns and cleared at the start of each iteration.
        List<GameObject> toCombine = new List<GameObject>(300);
        for (int patternIdx = 0; patternIdx < worldDef.patterns.mPatterns.Count; patternIdx++)
        {
            toCombine.Clear();

            var pattern = worldDef.patterns.mPatterns[patternIdx];

            //create gameobject that combined meshes will be parented under
            GameObject combineControl = new GameObject("PatternCombinedTemplate_" + patternIdx);
            // The root sits at the position of grid index 0, and each copy is placed in world
            // space relative to that same grid.
            combineControl.transform.position = WorldEditor.GetWorldPosition(0, Vector3.zero);

            for (int objIdx = 0, objLen = pattern.spawnObjects.Count; objIdx < objLen; objIdx++)
            {
                int objInfoIdx = pattern.spawnObjects[objIdx].classIdx;
                // Entries whose classIdx falls outside the definition list are skipped and stay in
                // the pattern.
                if (objInfoIdx >= 0 && objInfoIdx < worldDef.ObjectDefinitions.Count)
                {
                    SpawnObjectInfo info = worldDef.ObjectDefinitions[objInfoIdx];
                    GameObject objPrefab = info.prefab;
                    if (objPrefab && info.combineChildren && !info.isDynamic)
                    {
                        GameObject combinableObj = GameObject.Instantiate(objPrefab);
                        combinableObj.transform.position =
                            WorldEditor.GetWorldPosition(pattern.spawnObjects[objIdx].gridIdx, Vector3.zero) +
                            worldDef.ObjectDefinitions[objInfoIdx].offset.ToVector();
                        toCombine.Add(combinableObj);
                        // Flagged here and removed by the reverse loop below. Iterating from the
                        // end keeps RemoveAt from shifting entries that have not been checked yet.
                        // Any entry already disabled before this call is removed as well.
                        pattern.spawnObjects[objIdx].disabled = true;
                        combinableObj.transform.parent = combineControl.transform;
                    }
                }
            }

            for (int i = pattern.spawnObjects.Count - 1; i >= 0; i--)
            {
                if (pattern.spawnObjects[i].disabled)
                    pattern.spawnObjects.RemoveAt(i);
            }

            if (toCombine.Count > 0)
            {
                float complexity = 2f;

                SpawnObjectInfo info = new SpawnObjectInfo();
                info.prefab = combineControl;
                info.bFullyConstructed = true;
                info.id = "PatternTemplate_" + patternIdx;
                info.complexity = complexity;
                info.isDynamic = false;

                // A failed combine is only logged; the template is still registered and inserted
                // into the pattern.
                if (!WorldDefinition.CombineObjectMeshes(combineControl, info))
                {
                    Debug.LogWarning("Couldn't combine meshes for pattern for some reason: " + patternIdx);
                }

                // The count is read before Add, so it equals the new definition's index in the
                // list. For example, 20 definitions give the template index 20.
                int objInfoIdx = worldDef.ObjectDefinitions.Count;
                worldDef.ObjectDefinitions.Add(info);
                pattern.spawnObjects.Insert(0, new WorldObj(0, objInfoIdx));
                info.prefab.transform.position = WorldSpawnManager.RECYCLE_LOC;

                // The combined root gets the same runtime pieces as other spawnables: a kinematic
                // Rigidbody and a SpawnObjectScriptBase whose classIdx points at its new
                // definition.
                Rigidbody kphys = combineControl.AddComponent<Rigidbody>();
                kphys.isKinematic = true;

                SpawnObjectScriptBase combinedScriptable = combineControl.AddComponent<SpawnObjectScriptBase>();
                combinedScriptable.SetupSpawnable();
                combinedScriptable.noWhizBySound = true;
                combinedScriptable.classIdx = objInfoIdx;
                combinedScriptable.complexity = complexity;

                if (objInfoIdx == -1)
                {
                    Debug.LogWarning("Setting object index to -1 for " + info.id + ". this will cause issues!");
                }

                //move original objects out of the way
                combineControl.transform.position = new Vector3(-1000, 0, objInfoIdx * 1500);
            }
            else
            {
                // When nothing in the pattern was combinable, the empty root is removed. Destroy
                // is deferred and works in play mode, while edit mode requires DestroyImmediate.
                if (Application.isPlaying)
                {
                    UnityEngine.Object.Destroy(combineControl);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(combineControl);
                }
            }

        }
    }

    //call on world spawned: pre object definitions have spawned
    // sets up links based on ids
    static void FinalizeObjectDefinitions_SceneLoading(WorldDefinition def)
    {
        // Definitions without a prefab are logged and skipped. childrenSpawnInfos and the script's
        // childSpawnables are paired by index, so childSpawnables needs at least as many entries,
        // or the indexer throws.
        for (int i = 0; i < def.ObjectDefinitions.Count; i++)
        {
            SpawnObjectInfo info = def.ObjectDefinitions[i];
            GameObject spawnedPrefab = info.prefab;
            if (spawnedPrefab)
            {
                SpawnObjectScriptBase obj = info.prefab.GetComponent<SpawnObjectScriptBase>();
                if (!obj)
                {
                    Debug.LogError("Spawnable didn't have SpawnObjectScriptBase attached!");
                    continue;
                }

                info.isDynamic = obj.bIsDynamic;
                info.complexity = obj.complexity;

                Transform t = spawnedPrefab.transform;
                for (int childIdx = 0; childIdx < info.childrenSpawnInfos.Count; childIdx++)
                {
                    SpawnObjectChild childSpawn = info.childrenSpawnInfos[childIdx];
                    if (childSpawn == null)
                    {
                        Debug.LogWarning("Couldn't find child " + childIdx + "For object definition: " + info.id);
                        continue;
                    }

                    var childSpawnObj = obj.childSpawnables[childIdx];
                    if (!childSpawnObj)
                    {
                        Debug.LogWarning("Child object didn't have a ScriptableObjectBase attached to it, can't finish initializing parent: " + obj.name + " (child index: " + childIdx + ")");
                        continue;
                    }

                    SpawnObjectInfo link;
                    int linkObjIdx;
                    // Resolves the child by id among all definitions. The child's link and local
                    // instance are set only on a match; otherwise they are left unchanged.
                    if (def.GetSpawnObjectInfo(childSpawn.id, out link, out linkObjIdx))
                    {
                        childSpawn.childLink = link;
                        childSpawn.localPrefabInstance = childSpawnObj.gameObject; //note: must do this after instantiation
                    }
                    else
                    {
                        Debug.LogWarning("Couldn't find child link " + childIdx + "For object definition: " + info.id);
                        continue;
                    }
                }
            }
            else
            {
                Debug.Log("Couldn't find object prefab for " + info.id);
            }
        }
    }

    //finish setting up prefabs that are only carried over from scene
    static void FinalizeSpawnPrefabs(WorldDefinition def)
    {
        GameState gs = GameState.Instance();
        // Template setup, particle warm-up, deactivation and powerup scaling happen only with a
        // GameState present and the application playing. Otherwise only classIdx and radius are
        // computed.
        bool bPlayingGame = gs && Application.isPlaying;

        if (bPlayingGame)
        {
            WorldSpawnManager.CalculatePowerupScale();            
        }

        for (int i = 0; i < def.ObjectDefinitions.Count; i++)
        {
            GameObject spawnedPrefab = def.ObjectDefinitions[i].prefab;

            if (spawnedPrefab)
            {
                SpawnObjectScriptBase scriptObj = spawnedPrefab.GetComponent<SpawnObjectScriptBase>();
                if (scriptObj)
                {
                    // The class index is the definition's position in the list, which also covers
                    // combined templates appended during optimization.
                    scriptObj.classIdx = i;

                    //figure out the radius of spawnable
                    Bounds b = new Bounds(spawnedPrefab.transform.position, Vector3.zero);
                    // The bounds start as a zero-size box at the prefab's pivot and grow to
                    // include each non-null child renderer. Radius is the half-diagonal: one 2×2×2
                    // renderer centred on the pivot gives extents (1,1,1) and radius ≈1.732. With
                    // no renderers the radius is 0.
                    for (int rendIdx = 0; rendIdx < scriptObj.childRenderers.Length; rendIdx++)
                    {
                        Renderer r = scriptObj.childRenderers[rendIdx];
                        if (r)
                        {
                            b.Encapsulate(r.bounds);
                        }
                    }
                    scriptObj.radius = b.extents.magnitude;

                    //set up spawnable prefabs
                    if (bPlayingGame)
                    {
                        scriptObj.SetupTemplate_WorldLoaded(); //(also deactivates the template in the process)

                        //also simulate particles and stuff

                        var childParticleSystems = scriptObj.gameObject.GetComponentsInChildren<ParticleSystem>();
                        foreach (var ps in childParticleSystems)
                        {
                            // Each child particle system is advanced by 0.01 seconds, with restart
                            // set, before the template is deactivated.
                            ps.Simulate(0.01f, true);
                        }

                        scriptObj.SetSpawnableActive(false);
                    }
                }
                else
                {
                    Debug.LogError("Couldn't find SpawnObjectScriptbase for " + def.ObjectDefinitions[i].id);
                }
            }
        }
    }

    /// <summary>
    /// A non-empty id is looked up in the asset library; otherwise the material reference is left
    /// unchanged.
    /// </summary>
    static void PostLoadMaterialRef(MaterialRef mat)
    {
        if (mat.id != string.Empty)
        {
            mat.material = GameState.Instance().mAssetLibrary.FindMaterial(mat.id);
        }
    }

    /// <summary>
    /// Outside the editor, an existing file is first rotated: backup1 is copied over backup2, then
    /// the current file is copied to backup1. After the third save of "a", backup2 holds the first
    /// save and backup1 the second. The backup folder is always under USER_DEFAULT_WORLD_DIR, so
    /// files with the same name in different directories share backups.
    /// </summary>
    static bool SaveXMLToUserWorldDir(WorldSaveData data, string path)
    {        
        if (File.Exists(path) && !Application.isEditor)
        {
            //copy old version to backup dir
            string backupDir = GameState.USER_DEFAULT_WORLD_DIR + "/WorldFileBackups/";
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            string filenameNoExt = Path.GetFileNameWithoutExtension(path);
            string backupDestA = Path.Combine(backupDir, filenameNoExt + ".backup1.xml");
            string backupDestB = Path.Combine(backupDir, filenameNoExt + ".backup2.xml");

            //copy backup 1 to backup dest B
            if (File.Exists(backupDestA))
            {
                File.Copy(backupDestA, backupDestB, true);
            }

            //save current filedata to backup dest A
            File.Copy(path, backupDestA, true);
        }

        FileStream stream = null;
        bool bCanWrite = true;

        try
        {
            // FileMode.Create creates the file or truncates an existing one.
            stream = new FileStream(path, FileMode.Create);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Encountered a save error trying to write " + path + ".. Error:" + e.ToString());
            bCanWrite = false;
        }

        if(stream == null || !stream.CanWrite)
        {
            bCanWrite = false;
        }

        // If the target could not be opened or is not writable, the data goes to path +
        // ".alternate". That open is not guarded, so its exception reaches the caller.
        if (!bCanWrite)
        {
            Debug.Log("writing alternate save file due to error: " + path + ".alternate");
            stream = new FileStream(path + ".alternate", FileMode.Create);
        }

        try
        {
            WriteXMLToStream(data, stream);
        }
        finally
        {
            stream.Close();
        }

        // Returns true on every path that does not throw, including when the data went to the
        // alternate file.
        return true;
    }

    /// <summary>
    /// Returns null for a zero-length stream or any exception during parsing. Reading Length
    /// requires a seekable stream, as the FileStream and MemoryStream from LoadFromFile are.
    /// </summary>
    public static WorldSaveData ParseXMLFromStream(Stream stream)
    {
        if (stream.Length == 0)
        {
            Debug.LogError("ParseXMLFromStream failed because stream length was 0");
            return null;
        }

        try
        {
            // The event type list is filled before the serializer is built, because the serializer
            // receives those types as extra known types for event entries.
            GameEventsCollection.InitializeEventTypes();
            XmlSerializer serializer = new XmlSerializer(typeof(WorldSaveData), GameEventsCollection.allEventTypes);
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With the resolver cleared, the reader fetches no external resources while parsing.
            readerSettings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(stream, readerSettings);
            WorldSaveData data = serializer.Deserialize(xmlReader) as WorldSaveData;
            return data;
        }
        catch (System.Exception e)
        {
            Debug.LogError("Couldn't load world definition. Error: " + e);
            return null;
        }
    }

    /// <summary>
    /// Writes indented UTF-8 with an XML declaration, using the same extra event types as parsing.
    /// The stream is not closed here; SaveXMLToUserWorldDir closes it.
    /// </summary>
    public static void WriteXMLToStream(WorldSaveData data, Stream stream)
    {
        XmlWriterSettings xmlSettings = new XmlWriterSettings();

        xmlSettings.Indent = true;
        xmlSettings.OmitXmlDeclaration = false;
        xmlSettings.Encoding = System.Text.Encoding.UTF8;

        XmlSerializer serializer = new XmlSerializer(typeof(WorldSaveData), GameEventsCollection.allEventTypes);
        XmlWriter xmlWriter = XmlWriter.Create(stream, xmlSettings);

        serializer.Serialize(xmlWriter, data);
    }

}

/// <summary>
/// Pairs a pattern index with a weight. WorldStage keeps a list of these as the patterns a stage
/// draws from.
/// </summary>
public class PatternSelection
{
    public PatternSelection(int idx, float weight)
    {
        patternIdx = idx;
        patternWeight = weight;
    }

    public int patternIdx;
    public float patternWeight;
}
