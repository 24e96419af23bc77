/*
 * Renders a map layout into a minimap texture. It builds a temporary UI canvas with its own
 * camera, adds one image per connection and node, renders the camera explicitly into a render
 * texture and copies the pixels out. Generate fixes the order: the render texture exists before
 * the canvas camera targets it, drawing precedes readback, and every temporary object is destroyed
 * at the end.
 */
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using static Unity.Mathematics.math;

namespace Fennelia.MapGenerator {
	public class LayoutMinimapGenerator {
		private readonly LayoutMinimapGeneratorSettings _settings;
		private MapGeneratorLayout _layout;
		private Canvas _canvas;
		private RenderTexture _renderTexture;
		private Camera _camera;

		public LayoutMinimapGenerator(LayoutMinimapGeneratorSettings settings) {
			_settings = settings;
		}

		public Texture2D Generate(MapGeneratorLayout layout) {
			_layout = layout;

			CreateRenderTexture();
			CreateCanvas();
			CreateBackground();
			// Images become canvas children in draw order, and later siblings render over earlier
			// ones, so connections lie under nodes and player nodes sit above settlements, which
			// sit above neutral ones.
			foreach(var x in layout.connections) {
				DrawConnection(x);
			}

			foreach(var x in layout.nodes.Where(x => !x.IsPlayer && !x.IsSettlements)) {
				DrawNode(x);
			}

			foreach(var x in layout.nodes.Where(x => x.IsSettlements)) {
				DrawNode(x);
			}

			foreach(var x in layout.nodes.Where(x => x.IsPlayer)) {
				DrawNode(x);
			}

			CreateForeground();

			var texture = CreateTextureFromCanvas();
			DestroyAndCleanup();
			return texture;
		}

		private void CreateRenderTexture() {
			// 256 by 256 pixels with no depth buffer; this size also fixes the output texture
			// size.
			_renderTexture = new RenderTexture(256, 256, 0);
		}

		private void CreateCanvas() {
			var canvasObject = new GameObject(nameof(LayoutMinimapGenerator));
			_canvas = canvasObject.AddComponent<Canvas>();
			// The canvas is drawn by its own camera, which renders into the render texture rather
			// than the screen and clears to backgroundColor first.
			_canvas.renderMode = RenderMode.ScreenSpaceCamera;
			_canvas.planeDistance = 0;

			_camera = canvasObject.AddComponent<Camera>();
			_camera.orthographic = true;
			_camera.clearFlags = CameraClearFlags.SolidColor;
			_camera.backgroundColor = _settings.backgroundColor;
			_camera.targetTexture = _renderTexture;
			_camera.nearClipPlane = 0;

			_canvas.worldCamera = _camera;
		}

		private void CreateBackground() {
			if(_settings.backgroundSprite == null) {
				return;
			}

			CreateImage(_settings.backgroundSprite, Color.white, float3.zero);
		}

		private void DrawConnection(MapGeneratorLayoutConnection connection) {
			// Connections that name a node id absent from the layout are skipped; Single below
			// still throws if an id appears on more than one node.
			if(_layout.nodes.All(x => x.id != connection.nodeFrom)) {
				return;
			}

			if(_layout.nodes.All(x => x.id != connection.nodeTo)) {
				return;
			}

			var from = _layout.nodes.Single(x => x.id == connection.nodeFrom);
			var to = _layout.nodes.Single(x => x.id == connection.nodeTo);

			var fromPosition = ConvertPosition(from.minPoint, from.maxPoint);
			var toPosition = ConvertPosition(to.minPoint, to.maxPoint);
			var center = math.lerp(fromPosition, toPosition, 0.5f);

			var image = CreateImage(_settings.connectionSprite, _settings.connectionColor, center);

			var direction = toPosition - fromPosition;
			var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
			image.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

			var distance = math.distance(fromPosition, toPosition);
			var width = image.rectTransform.sizeDelta.x;
			// After SetNativeSize the image width is the sprite's pixel width, so scaling by
			// distance over width stretches it from one center to the other; e.g. nodes 100 px
			// apart with a 20 px sprite give a scale of 5.
			var scale = distance / width;

			image.transform.localScale = new Vector3(scale, _settings.connectionScale, 1);
		}

		private void DrawNode(MapGeneratorLayoutNode node) {
			var position = ConvertPosition(node.minPoint, node.maxPoint);
			var nodeSprite = node.IsPlayer ? _settings.playerNodeSprite : node.IsSettlements ? _settings.settlementNodeSprite : _settings.neutralNodeSprite;
			var nodeBorderSprite = node.IsPlayer ? _settings.playerNodeBorderSprite : node.IsSettlements ? _settings.settlementNodeBorderSprite : _settings.neutralNodeBorderSprite;
			// Player colors are indexed from player 1, so player 1 uses playerColors[0].
			var color = node.IsPlayer ? _settings.playerColors[node.player - 1] : node.IsSettlements ? _settings.settlementColor : _settings.neutralColor;

			var image = CreateImage(nodeSprite, color, position);
			var borderImage = CreateImage(nodeBorderSprite, Color.white, position);
			var scale = node.player > 0 ? _settings.playerScale : node.largeCenterArea ? _settings.settlementScale : _settings.neutralScale;
			image.transform.localScale = Vector3.one * scale;
			borderImage.transform.localScale = Vector3.one * scale;
		}

		private void CreateForeground() {
			if(_settings.foregroundSprite == null) {
				return;
			}

			CreateImage(_settings.foregroundSprite, Color.white, float3.zero);
		}

		private Texture2D CreateTextureFromCanvas() {
			// ReadPixels reads from RenderTexture.active, so the render texture is made active for
			// the copy and the previously active one is restored afterwards.
			var active = RenderTexture.active;
			RenderTexture.active = _renderTexture;
			_camera.Render();

			var texture = new Texture2D(_renderTexture.width, _renderTexture.height);
			texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
			texture.Apply();

			RenderTexture.active = active;
			return texture;
		}

		private void DestroyAndCleanup() {
			_layout = default;
			// The camera is a component on the canvas object, so destroying that object removes
			// both; clearing the fields lets Generate run again.
			Object.Destroy(_canvas.gameObject);
			_canvas = null;
			_renderTexture.Release();
			Object.Destroy(_renderTexture);
			_renderTexture = null;
			_camera = null;
		}

		private float3 ConvertPosition(float2 minPoint, float2 maxPoint) {
			var margin = (1 - _settings.drawArea) * 0.5f;
			var center = math.lerp(minPoint, maxPoint, 0.5f);
			var rect = _canvas.pixelRect;
			// Maps the box center into the middle drawArea share of the canvas around its origin;
			// e.g. width 256 and drawArea 0.8 give a margin of 0.1, so x 0 becomes -102.4 and x 1
			// becomes 102.4.
			var x = center.x * (rect.width * _settings.drawArea) + rect.width * margin - rect.width * 0.5f;
			var y = center.y * (rect.height * _settings.drawArea) + rect.height * margin - rect.width * 0.5f;
			return new float3(x, y, 0);
		}

		private Image CreateImage(Sprite sprite, Color color, float3 position) {
			var gameObject = new GameObject(sprite.name);
			gameObject.transform.SetParent(_canvas.transform);
			gameObject.transform.localPosition = position;
			gameObject.transform.localScale = Vector3.one;
			var image = gameObject.AddComponent<Image>();
			image.sprite = sprite;
			image.SetNativeSize();
			image.color = color;
			return image;
		}
	}
}
