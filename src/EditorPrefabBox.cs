/*
 * Holds prefab references assigned in the Inspector. EditorNextBlockPanel finds it with
 * FindObjectOfType and clones its TileButton.
 */
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;

public class EditorPrefabBox : MonoBehaviour
{
    public GameObject EditorConveyorPortalListItem;
    public GameObject EditorPopup;
    public GameObject EditorPortalItem;
    public GameObject EditorPortalListItem;
    public GameObject InputField;
    public GameObject StageScoreItem;
    public GameObject StageToggle;
    public GameObject TileButton;
    public GameObject TypeToggle;
}
