/*
 * Slides a continue menu in and out of view with tweens, and each of its three buttons closes it;
 * the back button also reopens the book's main menu. Open activates the hierarchy and animates it
 * to its on-screen spot. Close animates it away and deactivates it once the move ends.
 */
using UnityEngine;

public class ContinueMenuRu : MonoBehaviour
{
  public UIManagerRu uimanager;
  public GKObject continueButton;
  public GKObject start_over;
  public GKObject back;

  private Vector3 scale;
  private Vector3 menu_pos;
  private ReadMode mode;

  public void Awake()
  {
    menu_pos = new Vector3(0, -0.8f, 0);
    // Captured before any tween runs, so Open can return to the scene's own scale after its
    // squash.
    scale = gameObject.transform.localScale;
    mode = ReadMode.None;
    // Initially hide
    transform.localPosition = new Vector3(-1, -15, 0);

    start_over.onTap += (a, b) =>
    {
      Close();
    };
    continueButton.onTap += (a, b) =>
    {
      Close();
    };
    back.onTap += (a, b) =>
    {
      Close();
      uimanager.bookMainMenu.Open();
    };
  }

  public void Open(ReadMode mode)
  {
    CustomFunctions.SetActiveRecursively(gameObject, true);
    this.mode = mode;

    float delay = 0f;
    Tween.MoveTo(this.transform, "position", menu_pos, "time", 0.5f, "delay", delay + 0.5f);
    // Squashes to 70% width and 120% height over half a second, then eases back to the saved scale
    // in a quarter second once that completes.
    Tween.ScaleTo(this.transform, "x", scale.x * 0.7f, "y", scale.y * 1.2f, "time", 0.5f, "delay", delay + 0.5f,
        "oncomplete", (TweenCallback)(() =>
    {
      Tween.ScaleTo(this.transform, "x", scale.x, "y", scale.y, "time", 0.25f);
    }));
  }

  public void Close()
  {
    float delay = 0f;
    Tween.MoveTo(this.transform, "position", new Vector3(-1, -15, 20), "time", 0.3f, "delay", delay,
        "oncomplete", (TweenCallback)(() =>
        {
          CustomFunctions.SetActiveRecursively(gameObject, false);
        }));
    Tween.ScaleTo(this.transform, "x", 0.8f, "y", 1.2f, "time", 0.5f, "delay", delay);
    Tween.ScaleTo(this.transform, "x", 1, "y", 1, "time", 0.25f, "delay", delay + 0.5f);
  }
}
