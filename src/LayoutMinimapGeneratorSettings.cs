/*
 * Inspector asset holding the colors, sprites and scales that LayoutMinimapGenerator uses for
 * connections and for neutral, player and settlement nodes, plus optional background and
 * foreground sprites.
 */
using UnityEngine;

namespace Fennelia.MapGenerator {
	[CreateAssetMenu(fileName = nameof(LayoutMinimapGeneratorSettings), menuName = "Map Generator/Layout Minimap Settings")]
	public class LayoutMinimapGeneratorSettings : ScriptableObject {
		[Header("Connection")]
		public float connectionScale;

		public Color connectionColor;

		[Header("Neutral")]
		public float neutralScale;

		public Color neutralColor;

		public Sprite neutralNodeSprite;

		public Sprite neutralNodeBorderSprite;

		[Header("Player")]
		public float playerScale;

		/// <summary>
		/// Indexed by player number minus one, so it needs an entry for every player in a layout.
		/// </summary>
		public Color[] playerColors;

		public Sprite playerNodeSprite;

		public Sprite playerNodeBorderSprite;

		public Sprite connectionSprite;

		[Header("Settlement")]
		public float settlementScale;

		public Color settlementColor;

		public Sprite settlementNodeSprite;

		public Sprite settlementNodeBorderSprite;

		[Header("Background / Foreground")]
		public Color backgroundColor;

		public Sprite backgroundSprite;

		public Sprite foregroundSprite;

		/// <summary>
		/// drawArea is the fraction of canvas width and height that node centers spread over; 1
		/// uses the whole canvas.
		/// </summary>
		[Header("General")]
		public float drawArea = 1;
	}
}
