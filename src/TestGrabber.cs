/*
 * Test harness that, on click, starts a computer-versus-computer game and wires the grabber
 * controller to use this object as its card source. It listens for the starter-card notification
 * so it can build a view of that card when the controller asks for one.
 */
using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

public class TestGrabber : MonoBehaviour, GrabberController.ICardSource {
    public GrabberController controller;

    private CribbageGame game;

    public Theme theme;

    private Card lastCutCard;

    public void OnClick() {
        game = new CribbageGame(gameObject.GetActionRunner());

        controller.SetupForTesting(game, this);
        game.BeginGame(new ComputerPlayer(game, Intelligence.Dimwit), new ComputerPlayer(game, Intelligence.Superlative));
    }

    void Start() {
        // Registered in Start, so only starter cards announced after this point are captured.
        NotificationCenter.DefaultCenter.AddObserver(CutCardSelected, "CribbageGameStarterCardDetermined");
    }

    void CutCardSelected(Notification note) {
        lastCutCard = (Card)note.UserInfo["card"];
    }

    public GameObject GetCutCard() {
        // lastCutCard stays null until the notification has been received at least once.
        return theme.BuildCardView(lastCutCard, transform);
    }

    public void GiveBackCutCard(GameObject obj) {
        GameObject.Destroy(obj);
    }
}
