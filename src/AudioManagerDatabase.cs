using UnityEngine;

/// <summary>
/// Creates an asset from the menu path Zalvoria/Audio Manager/Database.
/// </summary>
[CreateAssetMenu(fileName = "New Audio Database", menuName = "Zalvoria/Audio Manager/Database")]
public class AudioManagerDatabase : ScriptableObject
{
    public AudioFile[] clips;
}
