/*
 * Marks a place where GameManager spawns an NPC from npcPrefab, unless bossPrefab takes that slot;
 * the editor draws it as gizmos.
 */
using UnityEngine;

namespace PokerFace.Core
{
    /// <summary>
    /// NPC生成点
    /// </summary>
    public class NPCSpawnPoint : MonoBehaviour
    {
        [Tooltip("要生成的NPC预制体")]
        public GameObject npcPrefab;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, 0.5f);
            Gizmos.DrawIcon(transform.position, "d_Animation.EventMarker", true);
        }
    }
}
