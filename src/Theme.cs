/*
 * Holds a theme's assets and builds card objects from them: an empty root named after the card,
 * with back and face instances as children and a CardView linked to the card, both halves and the
 * tap sound.
 */
using UnityEngine;

public class Theme : MonoBehaviour {
	
	public Object[] CardPrefabs;
	public GameObject CardBack;

	public Sprite[] Pegs;
	
	public GameObject Board;
	public GameObject Environment;
	
	public AudioClip tapSoundClip;
		public GameObject BuildCardView (Card card, Transform rootTransform) {
				GameObject cardView = new GameObject (card.ToString ());
				cardView.transform.parent = rootTransform;
				GameObject back = (GameObject)Instantiate (CardBack);
				back.transform.parent = cardView.transform;
				// The face comes from CardPrefabs at card.Index, so the array needs an entry for
				// every index used.
				GameObject face = (GameObject)Instantiate (CardPrefabs [card.Index]);
				face.transform.parent = cardView.transform;
				CardView view = cardView.AddComponent<CardView> ();
				view.Card = card;
				view.Back = back;
				view.Face = face;
				view.tapAudioClip = tapSoundClip;

				return cardView;
		}
}
