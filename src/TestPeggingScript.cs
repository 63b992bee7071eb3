/*
 * Test pegging driver: each click adds a random 1 to 9 points to the two players in turn, capped
 * at 121, and shows the result on the board. Once either player reaches 121, further clicks do
 * nothing.
 */
using UnityEngine;

public class TestPeggingScript : MonoBehaviour {
    public BoardView Board;

    private int playerIndex;
    private int[] scores = new int[2];

    public void OnClick() {
        if (scores[0] < 121 && scores[1] < 121) {
            // The int overload of Random.Range excludes its upper bound, so a step is between 1
            // and 9.
            scores[playerIndex] += UnityEngine.Random.Range(1, 10);

            if (scores[playerIndex] > 121)
                scores[playerIndex] = 121;

            Board.SetScore(scores[playerIndex], playerIndex, true, true);

            playerIndex = (playerIndex + 1) % 2;
        }
    }
}
