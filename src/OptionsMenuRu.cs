/*
 * Shows an options panel with a privacy-policy link and a purchase-restore button, both taken from
 * the MenuLocationRu passed to Open. Open activates the panel and hides both containers. It then
 * activates the location's two buttons, wires their taps and tweens the panel into view. Close
 * tweens the panel off-screen and deactivates it at the end of the move; Awake calls Close once so
 * the panel starts hidden. The back button closes the panel and reopens the book's main menu.
 */
using UnityEngine;

public class OptionsMenuRu : MonoBehaviour
{
  public UIManagerRu uimanager;
  public GKObject options_menu;
  public GKObject back;
  public GameObject policiesContainer;
  public GameObject restoresContainer;

  private Vector3 menu_pos;
  public Vector3 scale;

  private GKObject privacy;
  private GKObject restore;

  public void Awake()
  {
    menu_pos = new Vector3(0, 0.64f, 0);
    // Read before Close runs, so this is the scene's own scale, which Close's tweens return to.
    scale = gameObject.transform.localScale;
    Close();
    back.onTap += (a, b) =>
    {
      Close();
      uimanager.bookMainMenu.Open();
    };
  }

  public void Open(MenuLocationRu location)
  {
    CustomFunctions.SetActiveRecursively(gameObject, true);
    CustomFunctions.SetActiveRecursively(policiesContainer, false);
    CustomFunctions.SetActiveRecursively(restoresContainer, false);

    float delay = 0f;

    privacy = location.Policy;
    CustomFunctions.SetActiveRecursively(privacy.gameObject, true);
    restore = location.Restore;
    CustomFunctions.SetActiveRecursively(restore.gameObject, true);

    privacy.onTap += (a, b) =>
    {
      Application.OpenURL("http://storybooks.example/privacy/");
    };
    restore.onTap += (a, b) =>
    {
      iOSBinding.instance.Log("RestoreTap");
      Billing.instance.Restore((e) =>
      {
        // Both restore callbacks, success and failure alike, write 0 under the same key and save.
        BookStorePrefs.instance.SetInt("Book_is_Free", 0);
        BookStorePrefs.instance.Save();
      }, (e) =>
      {
        BookStorePrefs.instance.SetInt("Book_is_Free", 0);
        BookStorePrefs.instance.Save();
      });
    };

    Tween.MoveTo(this.options_menu, "position", menu_pos,
        "time", 0.5f,
        "delay", delay + 0.5f
        );
    // Squashes to 0.7 by 1.5, then settles to 1 by 1 in a quarter second once that completes.
    Tween.ScaleTo(this.options_menu, "x", 0.7f, "y", 1.5f, "time", 0.5f, "delay", delay + 0.5f,
        "oncomplete", (TweenCallback)(() =>
        {
          Tween.ScaleTo(this.options_menu, "x", 1, "y", 1, "time", 0.25f);
        }));
  }

  public void Close()
  {
    uimanager.bookMainMenu.bookShelf.setPauseBlink(false);
    float delay = 0f;
    Tween.MoveTo(this.options_menu, "position", new Vector3(-1, -15, 20), "time", 0.3f,
        "delay", delay,
        "oncomplete", (TweenCallback)(() =>
        {
          CustomFunctions.SetActiveRecursively(gameObject, false);
        }));
    Tween.ScaleTo(this.options_menu, "x", scale.x * 0.8f, "y", scale.y * 1.2f, "time", 0.5f, "delay", delay);
    Tween.ScaleTo(this.options_menu, "x", scale.x, "y", scale.y, "time", 0.25f, "delay", delay + 0.5f);
  }
}
