// Stand-in for the CocosSharp engine, which no registry here serves. It keeps a node tree
// (children with z-order, positions, anchor points, bounding boxes), reads sprite frames from a
// sprite sheet's .plist, hands taps and key presses from the game view to the event listeners,
// finishes move actions at once at their target and records the sound effects. It draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CocosSharp
{
    public struct CCPoint
    {
        public CCPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public override string ToString() => $"({X}, {Y})";
    }

    public struct CCSize
    {
        public CCSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }

    public struct CCSizeI
    {
        public CCSizeI(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct CCRect
    {
        public CCRect(float x, float y, float width, float height)
        {
            Origin = new CCPoint(x, y);
            Size = new CCSize(width, height);
        }

        public CCPoint Origin { get; set; }
        public CCSize Size { get; set; }

        public bool ContainsPoint(CCPoint point)
        {
            return point.X >= Origin.X && point.X <= Origin.X + Size.Width
                && point.Y >= Origin.Y && point.Y <= Origin.Y + Size.Height;
        }
    }

    public struct CCColor4B
    {
        public CCColor4B(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public enum CCViewResolutionPolicy { ShowAll }

    public enum CCKeys { None, Back }

    public class CCEvent
    {
    }

    public class CCEventKeyboard : CCEvent
    {
        public CCEventKeyboard(CCKeys keys)
        {
            Keys = keys;
        }

        public CCKeys Keys { get; }
    }

    public class CCTouch
    {
        public CCTouch(CCPoint location)
        {
            Location = location;
        }

        public CCPoint Location { get; }
    }

    public abstract class CCEventListener
    {
    }

    public class CCEventListenerTouchAllAtOnce : CCEventListener
    {
        public Action<List<CCTouch>, CCEvent> OnTouchesEnded { get; set; }
    }

    public class CCEventListenerKeyboard : CCEventListener
    {
        public Action<CCEventKeyboard> OnKeyReleased { get; set; }
    }

    public abstract class CCAction
    {
        internal abstract void Finish(CCNode target);
    }

    /// <summary>
    /// A move has no frame clock here: it ends at once at its target.
    /// </summary>
    public class CCMoveTo : CCAction
    {
        public CCMoveTo(float duration, CCPoint position)
        {
            Position = position;
        }

        public CCPoint Position { get; }

        internal override void Finish(CCNode target)
        {
            target.Position = Position;
        }
    }

    public class CCNode
    {
        private readonly List<CCNode> _children = new List<CCNode>();
        private readonly List<CCEventListener> _listeners = new List<CCEventListener>();
        private static long _arrival;
        private long _order;

        public CCNode Parent { get; private set; }
        public int ZOrder { get; private set; }
        public bool IsPaused { get; private set; }
        public CCPoint Position { get; set; }
        public CCPoint AnchorPoint { get; set; }
        public CCSize ContentSize { get; set; }

        public float PositionX
        {
            get => Position.X;
            set => Position = new CCPoint(value, Position.Y);
        }

        public float PositionY
        {
            get => Position.Y;
            set => Position = new CCPoint(Position.X, value);
        }

        /// <summary>
        /// The children front-most first: higher z-order first, then the later added.
        /// </summary>
        public IReadOnlyList<CCNode> Children =>
            _children.OrderByDescending(c => c.ZOrder).ThenByDescending(c => c._order).ToList();

        public CCRect BoundingBoxTransformedToParent =>
            new CCRect(Position.X - AnchorPoint.X * ContentSize.Width, Position.Y - AnchorPoint.Y * ContentSize.Height,
                ContentSize.Width, ContentSize.Height);

        public void AddChild(CCNode child, int zOrder = 0)
        {
            if (child.Parent != null)
                throw new InvalidOperationException("The node already has a parent.");
            child.Parent = this;
            child.ZOrder = zOrder;
            child._order = ++_arrival;
            _children.Add(child);
        }

        public void RemoveChild(CCNode child, bool cleanup = true)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        public void RemoveFromParent()
        {
            Parent?.RemoveChild(this);
        }

        public void RemoveAllChildren(bool cleanup = true)
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }

        public void AddEventListener(CCEventListener listener)
        {
            _listeners.Add(listener);
        }

        public void StopAllActions()
        {
        }

        public Task RunActionAsync(CCAction action)
        {
            action.Finish(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A paused node and the nodes below it get no events.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// The listeners of this node and its children that are not paused, front-most first.
        /// </summary>
        internal IEnumerable<T> ActiveListeners<T>() where T : CCEventListener
        {
            if (IsPaused)
                yield break;
            foreach (var child in Children)
                foreach (var listener in child.ActiveListeners<T>())
                    yield return listener;
            foreach (var listener in _listeners.OfType<T>().ToList())
                yield return listener;
        }
    }

    public class CCLayer : CCNode
    {
    }

    public class CCLayerColor : CCLayer
    {
        public CCLayerColor(CCColor4B? color = null)
        {
        }
    }

    public class CCScene : CCNode
    {
        public CCScene(CCGameView gameView)
        {
            GameView = gameView;
        }

        public CCGameView GameView { get; }
    }

    public class CCSpriteFrame
    {
        public CCSpriteFrame(string textureFilename, CCRect rect)
        {
            TextureFilename = textureFilename;
            ContentSize = rect.Size;
        }

        public string TextureFilename { get; }
        public CCSize ContentSize { get; }
    }

    /// <summary>
    /// A sprite is as large as its frame and anchored at its centre.
    /// </summary>
    public class CCSprite : CCNode
    {
        public CCSprite(CCSpriteFrame spriteFrame)
        {
            SpriteFrame = spriteFrame ?? throw new ArgumentNullException(nameof(spriteFrame));
            ContentSize = spriteFrame.ContentSize;
            AnchorPoint = new CCPoint(0.5f, 0.5f);
        }

        public CCSpriteFrame SpriteFrame { get; }
    }

    /// <summary>
    /// The frames of a cocos2d sprite sheet: a .plist whose "frames" dictionary maps each frame's
    /// name to its "frame" rectangle, written "{{x,y},{w,h}}". It is read from the content folder.
    /// </summary>
    public class CCSpriteSheet
    {
        public CCSpriteSheet(string plistFile)
        {
            var path = Path.Combine(CCGameView.ContentFolder, plistFile);
            var root = XDocument.Load(path).Root.Element("dict");
            var frames = ValueOf(root, "frames");
            foreach (var key in frames.Elements("key"))
            {
                var frame = ValueOf((XElement)key.NextNode, "frame").Value;
                var n = Regex.Matches(frame, @"-?\d+(\.\d+)?").Cast<Match>().Select(m => float.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                Frames.Add(new CCSpriteFrame(key.Value, new CCRect(n[0], n[1], n[2], n[3])));
            }
        }

        public List<CCSpriteFrame> Frames { get; } = new List<CCSpriteFrame>();

        private static XElement ValueOf(XElement dict, string key)
        {
            var keyElement = dict.Elements("key").First(k => k.Value == key);
            return (XElement)keyElement.NextNode;
        }
    }

    /// <summary>
    /// The view the platform shows the game in; the platform hands taps and released keys to it.
    /// </summary>
    public class CCGameView
    {
        /// <summary>
        /// Where sprite sheets are read from: the Content folder beside the program.
        /// </summary>
        public static string ContentFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Content");

        public CCSizeI DesignResolution { get; set; }
        public CCViewResolutionPolicy ResolutionPolicy { get; set; }
        public CCScene Scene { get; private set; }

        public void RunWithScene(CCScene scene)
        {
            Scene = scene;
        }

        /// <summary>
        /// A tap at a point in design coordinates, handed to the touch listeners front-most first.
        /// </summary>
        public void Tap(CCPoint location)
        {
            var touches = new List<CCTouch> { new CCTouch(location) };
            foreach (var listener in Scene.ActiveListeners<CCEventListenerTouchAllAtOnce>().ToList())
                listener.OnTouchesEnded?.Invoke(touches, new CCEvent());
        }

        public void ReleaseKey(CCKeys key)
        {
            foreach (var listener in Scene.ActiveListeners<CCEventListenerKeyboard>().ToList())
                listener.OnKeyReleased?.Invoke(new CCEventKeyboard(key));
        }
    }

    /// <summary>
    /// Keeps which effects are loaded and which were played, in order.
    /// </summary>
    public class CCAudioEngine
    {
        public static CCAudioEngine SharedEngine { get; } = new CCAudioEngine();

        public HashSet<string> LoadedEffects { get; } = new HashSet<string>();
        public List<string> PlayedEffects { get; } = new List<string>();

        public void PreloadEffect(string filename)
        {
            LoadedEffects.Add(filename);
        }

        public void PlayEffect(string filename, bool loop = false)
        {
            PlayedEffects.Add(filename);
        }

        public void UnloadEffect(string filename)
        {
            LoadedEffects.Remove(filename);
        }
    }
}
