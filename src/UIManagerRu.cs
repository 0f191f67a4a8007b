/*
 * Holds the menu's camera and main-menu references and toggles input. enableButtons and
 * disableButtons switch all GKTouchManager touches on or off and keep isButtonPressed in step.
 * Start turns off multi-touch and enables the buttons.
 */
using Parse;
using UnityEngine;

public class UIManagerRu : MonoBehaviour
{
  public enum CameraView { None = 0, Initial, Top, Front }
  public Camera rayCamera;
  public GameObject cameraWrapper;
  public BookMainMenuRu bookMainMenu;

  public GKObject house;

  public CameraView cameraView = CameraView.None;

  public bool isButtonPressed;

  private GKObject down_object;
  private Vector3 down_position;

  public bool isActive = true;

  void Start()
  {
    Input.multiTouchEnabled = false;
    enableButtons();
  }

  public void enableButtons()
  {
    isButtonPressed = false;
    GKTouchManager.EnableAllTouches();
  }

  public void disableButtons()
  {
    isButtonPressed = true;
    GKTouchManager.DisableAllTouches();
  }

  void Activate()
  {
    isActive = true;
  }
}
