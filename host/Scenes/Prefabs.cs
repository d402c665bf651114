/*
 * Defines the card prefabs. Food and context cards share one layout under rig: front, back, title,
 * description and picture, plus the card controller, movement, scaling and drag components.
 * Context cards add twenty consignes icons, ten under mandatory and ten under forbidden, and take
 * CardCFiller instead of CardFiller.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The card prefabs that FoodCard, PhysicalActivityCard and ContextCard instantiate.</summary>
    static void RegisterPrefabs()
    {
        Build.Prefab(FoodCard.PrefabPath, go => Card(go, false));
        Build.Prefab(ContextCard.PrefabPath, go => Card(go, true));
    }

    static void Card(GameObject go, bool context)
    {
        go.tag = "Card";
        Build.Add<CanvasGroup>(go);
        Build.Add<Image>(go);
        Build.Add<Image>(go, "rig/Front");
        Build.Add<Image>(go, "rig/Back");
        Build.Text(go, "rig/Front/desc/bgtitle/Title");
        Build.Text(go, "rig/Front/desc/Desc");
        Build.Add<Image>(go, "rig/Front/Picture");
        if (context)
        {
            // Two panels times ten icon names give twenty Image paths, for example
            // rig/Front/consignes/forbidden/content/vpo.
            foreach (string panel in new[] { "mandatory", "forbidden" })
                foreach (string icon in new[] { "fl", "f", "pl", "vpo", "mg", "ps", "c", "e", "m", "d" })
                    Build.Add<Image>(go, "rig/Front/consignes/" + panel + "/content/" + icon);
            Build.Add<CardCFiller>(go);
        }
        else
        {
            Build.Add<CardFiller>(go);
        }
        Build.Add<CardCtrl>(go);
        Build.Add<MoveCtrl>(go);
        Build.Add<SimpleScaleToFit>(go);
        Build.Add<DragHandler>(go);
    }
}
