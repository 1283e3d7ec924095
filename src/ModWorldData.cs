// The server's portal world (name, file, version), made by CylelinUser.ParseModData.
public class ModWorldData : WorldInfo {
}
