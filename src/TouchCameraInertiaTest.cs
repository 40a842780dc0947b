using UnityEngine;

/// <summary>
/// The map camera (on Camera.main): one finger drags the view, which keeps gliding and slows down
/// after the finger lifts; two fingers pinch to zoom between the size limits. It can follow a
/// moving object (a caravan on the world map) instead. The view never leaves the current map's
/// grid: the world map in the big map scene, the battle map elsewhere. While a building is dragged
/// the camera stays still.
/// </summary>
public class TouchCameraInertiaTest : MonoBehaviour
{
    public float _minOrthographicSize = 1.5f;
    public float _maxOrthographicSize = 8f;
    /// <summary>How fast the glide after a drag dies out (fraction lost per second).</summary>
    public float _inertiaDamping = 4f;
    /// <summary>How fast the zoom reaches its target size (fraction per second).</summary>
    public float _zoomSpeed = 10f;

    private Camera _camera;
    private float _finalOrthographicSize;
    private Vector3 _velocity;
    private Transform _follow;
    private bool _dragging;
    private Vector2 _lastTouch;
    private float _lastPinch;

    void Awake()
    {
        _camera = GetComponent<Camera>();
        _finalOrthographicSize = _camera.orthographicSize;
    }

    /// <summary>Starts the view of a newly loaded map: no glide, no follow, inside the limits.</summary>
    public void init()
    {
        _follow = null;
        _velocity = Vector3.zero;
        _dragging = false;
        _finalOrthographicSize = _camera.orthographicSize;
        adjustToLimits();
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (_follow != null)
        {
            moveCameraToPosition(_follow.position);
        }
        else if (Singleton<TouchController>.Instance.getState() != TouchController.TouchState.MOVING_BUILDING)
        {
            readTouches(dt);
        }
        if (!_dragging && _follow == null && _velocity != Vector3.zero)
        {
            transform.position += _velocity * dt;
            _velocity *= Mathf.Max(0f, 1f - _inertiaDamping * dt);
            if (_velocity.sqrMagnitude < 0.0001f)
                _velocity = Vector3.zero;
        }
        _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, _finalOrthographicSize, Mathf.Clamp01(_zoomSpeed * dt));
        adjustToLimits();
    }

    private void readTouches(float dt)
    {
        if (Input.touchCount >= 2)
        {
            _dragging = false;
            float pinch = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            if (Input.GetTouch(0).phase != TouchPhase.Began && Input.GetTouch(1).phase != TouchPhase.Began && _lastPinch > 0f && pinch > 0f)
                setFinalOrtographicSize(_finalOrthographicSize * _lastPinch / pinch, false);
            _lastPinch = pinch;
            return;
        }
        _lastPinch = 0f;
        if (Input.touchCount == 0)
        {
            _dragging = false;
            return;
        }
        Touch touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Began || !_dragging)
        {
            _dragging = true;
            _velocity = Vector3.zero;
            _lastTouch = touch.position;
            return;
        }
        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
        {
            _dragging = false;
            return;
        }
        Vector3 delta = _camera.ScreenToWorldPoint(_lastTouch) - _camera.ScreenToWorldPoint(touch.position);
        delta.z = 0f;
        transform.position += delta;
        if (dt > 0f)
            _velocity = delta / dt;
        _lastTouch = touch.position;
    }

    public float getFinalOrtographicSize()
    {
        return _finalOrthographicSize;
    }

    /// <summary>The zoom goes to size (within the limits), at once when immediate.</summary>
    public void setFinalOrtographicSize(float size, bool immediate)
    {
        _finalOrthographicSize = Mathf.Clamp(size, _minOrthographicSize, _maxOrthographicSize);
        if (immediate)
            _camera.orthographicSize = _finalOrthographicSize;
    }

    /// <summary>Keeps the zoom within its limits and the view's centre on the current map.</summary>
    public void adjustToLimits()
    {
        _finalOrthographicSize = Mathf.Clamp(_finalOrthographicSize, _minOrthographicSize, _maxOrthographicSize);
        _camera.orthographicSize = Mathf.Clamp(_camera.orthographicSize, _minOrthographicSize, _maxOrthographicSize);
        GridSpace grid = Singleton<SceneManager>.Instance.isBigMapScene() ? Constants.BIG_MAP_GRID_SPACE : Constants.BATTLE_MAP_GRID_SPACE;
        Vector2 a = grid.origin;
        Vector2 b = grid.origin + grid.xStep * grid.numCols;
        Vector2 c = grid.origin + grid.yStep * grid.numRows;
        Vector2 d = b + grid.yStep * grid.numRows;
        Vector3 pos = transform.position;
        pos.x = Mathf.Clamp(pos.x, Mathf.Min(Mathf.Min(a.x, b.x), Mathf.Min(c.x, d.x)), Mathf.Max(Mathf.Max(a.x, b.x), Mathf.Max(c.x, d.x)));
        pos.y = Mathf.Clamp(pos.y, Mathf.Min(Mathf.Min(a.y, b.y), Mathf.Min(c.y, d.y)), Mathf.Max(Mathf.Max(a.y, b.y), Mathf.Max(c.y, d.y)));
        transform.position = pos;
    }

    /// <summary>Centres the view on pos (its z is ignored).</summary>
    public void moveCameraToPosition(Vector3 pos)
    {
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        _velocity = Vector3.zero;
        adjustToLimits();
    }

    public void setFollow(Transform target)
    {
        _follow = target;
        _velocity = Vector3.zero;
    }

    public bool isFollowing()
    {
        return _follow != null;
    }

    public void stopFollow()
    {
        _follow = null;
    }
}
