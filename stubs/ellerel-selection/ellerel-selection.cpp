// Stand-in for the native grasp engine "ellerel-selection", written for this program from the way
// its C# layer (src/ElleRel/VG_SelectionInterface.cs) calls it. It is not a grasp
// synthesiser: it keeps what the C# side hands it (transform-data records, objects, avatars and
// their bones, sensors and hand input, weights, gestures, a recording, a grasp DB, settings) and
// answers from that, with a few plain rules:
//  - a hand whose grab strength reaches 0.5 takes the nearest selectable object in hand range and
//    holds it, the object keeping its pose relative to the wrist, until the strength falls below
//    0.5 (unless release is blocked); the object then lands in the just-released list;
//  - a joint state is clamped to the joint's limits and moves the object along (prismatic) or
//    about (revolute) its axis; a held jointed object follows the wrist along its joint;
//  - a recording keeps each step's hand input of the avatars and a replay plays it back;
//  - the grasp DB is a table of (object hash, hand side, wrist pose relative to the object, label)
//    written to and read from a simple text format of its own.
// Build: g++ -std=c++17 -O1 -shared -fPIC -o libellerel-selection.so ellerel-selection.cpp
//
// Numbers shared with the C# enums (the return codes are fixed by the team contract; the others
// are the values this stand-in emits or interprets, and the C# enums must use the same):
//   VG_ReturnCode: SUCCESS 0, ARTICULATION_NO_CHANGE 1, ARGUMENT_ERROR -1, UNKNOWN_AVATAR -2,
//     AVATAR_BLOCKED -3, AVATAR_ALREADY_REGISTERED -4, INVALID_AVATAR -5, INVALID_LIMB -6,
//     INVALID_OBJECT -7, INVALID_TARGET -8, DLL_FUNCTION_FAILED -9, DLL_NOT_INITIALIZED -10,
//     DLLEXCEPTION_RUNTIME -11, NULLPTR_ARGUMENT -12, UNSUPPORTED_FUNCTION -13,
//     LOAD_GRASP_DB_FAILED -14, SAVE_GRASP_DB_FAILED -15, NO_HASH_AVAILABLE -16, NO_SENSOR_DB -17,
//     OBJECT_NO_BAKE -18, OBJECT_NO_GRASPS -19, ARTICULATION_SETUP_FAILED -20,
//     AVATAR_REGISTRATION_FAILED -21, INVALID_RIG -22, SENSOR_REGISTRATION_FAILED -23,
//     OBJECT_REGISTRATION_FAILED -24. vgsRegisterSkinClusterFromData fails with +1.
//   VG_HandSide: UNKNOWN_HANDSIDE 0, LEFT 1, RIGHT 2.
//   VG_BoneType: WRIST 0 (others stored as given).
//   VG_InteractionMode: EMPTY 0, HOLD 4, HOLD_MULTIHAND 5 (the only ones emitted; see kMode*).
//   VG_JointType: FLOATING 0, REVOLUTE (= ROTATION) 1, PRISMATIC 2, CONE 3, PLANAR 4, FIXED 5,
//     ROOT 6.  VG_MotionType: Limited 0 (anything else is not clamped).
//   VG_GraspLabel: SUCCEEDED 0, PRIMARY 1, DISABLED 2.
//   VG_InteractionType TRIGGER_GRASP 0 and VG_SynthesisMethod DYNAMIC_GRASP 0 are the defaults.
// Debug messages go to the function C# set with vgsSetDebugFunction as "Info: ...",
// "Warning: ..." or "Error: ..." (the C# side logs by whether the text contains "error" or
// "warning"); they are also appended to <debug path>/<debug file> when a debug path was set.

#include <cmath>
#include <cstdarg>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <algorithm>
#include <fstream>
#include <map>
#include <set>
#include <sstream>
#include <string>
#include <tuple>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

// ---------------------------------------------------------------------------------------------
// Numbers
// ---------------------------------------------------------------------------------------------
enum : int32_t
{
    SUCCESS = 0, ARGUMENT_ERROR = -1, UNKNOWN_AVATAR = -2, AVATAR_BLOCKED = -3, INVALID_AVATAR = -5,
    INVALID_LIMB = -6, INVALID_OBJECT = -7, INVALID_TARGET = -8, NULLPTR_ARGUMENT = -12,
    SAVE_GRASP_DB_FAILED = -15, NO_SENSOR_DB = -17, ARTICULATION_SETUP_FAILED = -20, INVALID_RIG = -22,
    SKIN_CLUSTER_FAILED = 1
};
enum : int32_t { kLeft = 1, kRight = 2 };
enum : int32_t { kWrist = 0 };
enum : int32_t { kModeEmpty = 0, kModeGrasp = 2, kModeHold = 4, kModeHoldMultihand = 5 };
enum : int32_t { kFloating = 0, kRevolute = 1, kPrismatic = 2, kCone = 3, kPlanar = 4, kFixed = 5, kRoot = 6 };
enum : int32_t { kMotionLimited = 0 };
enum : int32_t { kLabelSucceeded = 0, kLabelPrimary = 1, kLabelDisabled = 2 };
static const float kGrabThreshold = 0.5f;
static const float kHandRange = 0.1f; // squared distance, as the C# side measures hand range

// ---------------------------------------------------------------------------------------------
// Rigid pose math on Unity matrices (16 floats, column-major, [12..14] translation). Row 3 may
// carry a scale on the way in; results are written as plain poses (row 3 = 0,0,0,1).
// ---------------------------------------------------------------------------------------------
struct Pose { float R[3][3]; float t[3]; };
struct V3 { float x, y, z; };
static V3 add(V3 a, V3 b) { return { a.x + b.x, a.y + b.y, a.z + b.z }; }
static V3 sub(V3 a, V3 b) { return { a.x - b.x, a.y - b.y, a.z - b.z }; }
static V3 mul(V3 a, float s) { return { a.x * s, a.y * s, a.z * s }; }
static float dot(V3 a, V3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static V3 cross(V3 a, V3 b) { return { a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x }; }
static V3 norm(V3 a) { float l = std::sqrt(dot(a, a)); return l > 1e-9f ? mul(a, 1.0f / l) : a; }

static void identity(float* m) { for (int i = 0; i < 16; ++i) m[i] = (i % 5 == 0) ? 1.0f : 0.0f; }
static Pose toPose(const float* m)
{
    Pose p;
    for (int r = 0; r < 3; ++r)
        for (int c = 0; c < 3; ++c) p.R[r][c] = m[c * 4 + r];
    for (int r = 0; r < 3; ++r) p.t[r] = m[12 + r];
    return p;
}
static void fromPose(const Pose& p, float* m)
{
    identity(m);
    for (int r = 0; r < 3; ++r)
        for (int c = 0; c < 3; ++c) m[c * 4 + r] = p.R[r][c];
    for (int r = 0; r < 3; ++r) m[12 + r] = p.t[r];
}
static V3 rot(const Pose& p, V3 v)
{
    return { p.R[0][0] * v.x + p.R[0][1] * v.y + p.R[0][2] * v.z,
             p.R[1][0] * v.x + p.R[1][1] * v.y + p.R[1][2] * v.z,
             p.R[2][0] * v.x + p.R[2][1] * v.y + p.R[2][2] * v.z };
}
static V3 pos(const Pose& p) { return { p.t[0], p.t[1], p.t[2] }; }
static Pose compose(const Pose& a, const Pose& b)
{
    Pose o;
    for (int r = 0; r < 3; ++r)
        for (int c = 0; c < 3; ++c)
            o.R[r][c] = a.R[r][0] * b.R[0][c] + a.R[r][1] * b.R[1][c] + a.R[r][2] * b.R[2][c];
    V3 t = add(rot(a, pos(b)), pos(a));
    o.t[0] = t.x; o.t[1] = t.y; o.t[2] = t.z;
    return o;
}
static Pose inverse(const Pose& a)
{
    Pose o;
    for (int r = 0; r < 3; ++r)
        for (int c = 0; c < 3; ++c) o.R[r][c] = a.R[c][r];
    V3 t = mul(rot(o, pos(a)), -1.0f);
    o.t[0] = t.x; o.t[1] = t.y; o.t[2] = t.z;
    return o;
}
static Pose translation(V3 v)
{
    float m[16]; identity(m); m[12] = v.x; m[13] = v.y; m[14] = v.z;
    return toPose(m);
}
static Pose rotationAbout(V3 axis, float angle)
{
    V3 a = norm(axis);
    float c = std::cos(angle), s = std::sin(angle), k = 1 - c;
    Pose p = translation({ 0, 0, 0 });
    p.R[0][0] = c + a.x * a.x * k;       p.R[0][1] = a.x * a.y * k - a.z * s; p.R[0][2] = a.x * a.z * k + a.y * s;
    p.R[1][0] = a.y * a.x * k + a.z * s; p.R[1][1] = c + a.y * a.y * k;       p.R[1][2] = a.y * a.z * k - a.x * s;
    p.R[2][0] = a.z * a.x * k - a.y * s; p.R[2][1] = a.z * a.y * k + a.x * s; p.R[2][2] = c + a.z * a.z * k;
    return p;
}

// ---------------------------------------------------------------------------------------------
// A. Transform-data records (owned by C#; no registry, so Delete is safe on any thread)
// ---------------------------------------------------------------------------------------------
struct Joint
{
    int32_t type = kFloating, motion = kMotionLimited, affordance = 1, userCenter = 0;
    float axis[3] = { 0, 0, 0 }, axis2[3] = { 0, 0, 0 }, pivot[3] = { 0, 0, 0 }, range[2] = { 0, 0 };
    float velocity = 0, screw = 0;
};
struct Rec
{
    int32_t id = 0, parent = -1, matrixType = 0, interaction = 0, synthesis = 0;
    uint32_t hash = 0;
    std::string name;
    float m[16];
    float throwVel = 2.0f, throwAng = 1.0f;
    Joint joint;
    Rec() { identity(m); }
};
static Rec* R(void* p) { return static_cast<Rec*>(p); }

API void* vgsTransformDataCreate() { return new Rec(); }
API void vgsTransformDataDelete(void* t) { delete R(t); }
API void vgsTransformDataListCreate(void* list, int32_t n);
API void vgsTransformDataSetObjectName(void* t, const char* s) { if (t) R(t)->name = s ? s : ""; }
API void vgsTransformDataSetObjectHash(void* t, uint32_t h) { if (t) R(t)->hash = h; }
API uint32_t vgsTransformDataGetObjectHash(void* t) { return t ? R(t)->hash : 0; }
API void vgsTransformDataSetId(void* t, int32_t id) { if (t) R(t)->id = id; }
API int32_t vgsTransformDataGetId(void* t) { return t ? R(t)->id : 0; }
API void vgsTransformDataSetMatrix(void* t, const float* m) { if (t && m) std::memcpy(R(t)->m, m, sizeof(float) * 16); }
API float* vgsTransformDataGetMatrix(void* t) { return t ? R(t)->m : nullptr; }
API void vgsTransformDataSetParentId(void* t, int32_t id) { if (t) R(t)->parent = id; }
API int32_t vgsTransformDataGetParentId(void* t) { return t ? R(t)->parent : -1; }
API void vgsTransformDataSetMatrixType(void* t, int32_t v) { if (t) R(t)->matrixType = v; }
API void vgsTransformDataSetInteractionType(void* t, int32_t v) { if (t) R(t)->interaction = v; }
API void vgsTransformDataSetSynthesisMethod(void* t, int32_t v) { if (t) R(t)->synthesis = v; }
API void vgsTransformDataSetThrowVelocityScale(void* t, float v) { if (t) R(t)->throwVel = v; }
API void vgsTransformDataSetThrowAngularVelocityScale(void* t, float v) { if (t) R(t)->throwAng = v; }
API void vgsTransformDataSetUserSpecifiedJointCenter(void* t, int32_t v) { if (t) R(t)->joint.userCenter = v ? 1 : 0; }
API void vgsTransformDataSetAffordance(void* t, int32_t v) { if (t) R(t)->joint.affordance = v; }
API int32_t vgsTransformDataGetAffordance(void* t) { return t ? R(t)->joint.affordance : 0; }
API void vgsTransformDataSetArticulationType(void* t, int32_t v) { if (t) R(t)->joint.type = v; }
API void vgsTransformDataSetArticulationMotionType(void* t, int32_t v) { if (t) R(t)->joint.motion = v; }
API int32_t vgsTransformDataGetArticulationMotionType(void* t) { return t ? R(t)->joint.motion : 0; }
static void set3(float* d, float x, float y, float z) { d[0] = x; d[1] = y; d[2] = z; }
static void get3(const float* s, float* x, float* y, float* z) { if (x) *x = s[0]; if (y) *y = s[1]; if (z) *z = s[2]; }
API void vgsTransformDataSetArticulationAxis(void* t, float x, float y, float z) { if (t) set3(R(t)->joint.axis, x, y, z); }
API void vgsTransformDataGetArticulationAxis(void* t, float* x, float* y, float* z) { if (t) get3(R(t)->joint.axis, x, y, z); }
API void vgsTransformDataSetArticulationAxis2(void* t, float x, float y, float z) { if (t) set3(R(t)->joint.axis2, x, y, z); }
API void vgsTransformDataGetArticulationAxis2(void* t, float* x, float* y, float* z) { if (t) get3(R(t)->joint.axis2, x, y, z); }
API void vgsTransformDataSetArticulationPivot(void* t, float x, float y, float z) { if (t) set3(R(t)->joint.pivot, x, y, z); }
API void vgsTransformDataGetArticulationPivot(void* t, float* x, float* y, float* z) { if (t) get3(R(t)->joint.pivot, x, y, z); }
API void vgsTransformDataSetArticulationRange(void* t, float a, float b) { if (t) { R(t)->joint.range[0] = a; R(t)->joint.range[1] = b; } }
API void vgsTransformDataGetArticulationRange(void* t, float* a, float* b)
{
    if (!t) return;
    if (a) *a = R(t)->joint.range[0];
    if (b) *b = R(t)->joint.range[1];
}
API float vgsTransformDataGetArticulationVelocity(void* t) { return t ? R(t)->joint.velocity : 0; }
API void vgsTransformDataSetArticulationVelocity(void* t, float v) { if (t) R(t)->joint.velocity = v; }
API float vgsTransformDataGetArticulationScrewRate(void* t) { return t ? R(t)->joint.screw : 0; }
API void vgsTransformDataSetArticulationScrewRate(void* t, float v) { if (t) R(t)->joint.screw = v; }

// ---------------------------------------------------------------------------------------------
// Engine state
// ---------------------------------------------------------------------------------------------
struct Obj
{
    int32_t id = 0, parent = -1, interaction = 0, synthesis = 0;
    uint32_t hash = 0;
    std::string name;
    float world[16], zeroWorld[16], zeroLocal[16], origZeroWorld[16], origZeroLocal[16], target[16];
    float scale[3] = { 1, 1, 1 };
    Joint cur, orig;
    float throwVel = 2.0f, throwAng = 1.0f, weight = 1.0f, simWeight = 0, origSimWeight = 0;
    float push[3] = { 0, 0, 0 }, state1 = 0, state2 = 0, box[6] = { 0, 0, 0, 0, 0, 0 };
    bool dual = false, origDual = false, physical = false, poseExternal = false;
    bool dirty = false, hasTarget = false, hasExternalJoint = false;
    int32_t externalJointType = 0;
    float externalJoint[6] = { 0, 0, 0, 0, 0, 0 };
    std::vector<float> disc, disc2, origDisc, origDisc2;
};
struct Bone { int32_t id, parent; std::string name; float m[16]; };
struct Avatar
{
    int32_t urdf = 0, inputType = 0, sensor1 = -1, sensor2 = -1, sensorSide = 0;
    bool remote = false, mirror = false, complete = false, hasSensor = false;
    bool byRecorded = false, recordingStates = false, calibration = false, fingerCalibration = false;
    std::vector<Bone> bones;
    std::map<int32_t, std::pair<std::vector<int32_t>, std::vector<float>>> skin;
    std::map<std::pair<int32_t, int32_t>, int32_t> boneTags;                // (side, boneType) -> id
    std::map<std::tuple<int32_t, int32_t, int32_t>, int32_t> fingerTags;    // (side, finger, bone) -> id
    std::map<int32_t, std::vector<float>> origin, offset;                   // per sensor type
    std::map<int32_t, float> weights;                                       // avatar-specific selection weights
    std::map<int32_t, int32_t> controlProfile;                              // sensor type -> pos|rot<<1|finger<<2|grasp<<3
    double strengthFilter[3] = { 0, 0, 0 }, positionFilter[3] = { 0, 0, 0 };
    bool replaying[3] = { false, false, false };
    size_t replayStep = 0;
};
struct Hand
{
    bool active = true, input = false, blockRelease = false, mustOpen = false, hasGesture = false;
    float grab = 0, grabPrev = 0, grabVel = 0, liftY = 0;
    int32_t mode = kModeEmpty, selected = -1, held = -1, upstream = -1, gesture = 0, currentGrasp = -1;
    long switchStep = -2;   // step at which the hand switched from one held object to another
    float rel[16];
    Hand() { identity(rel); }
};
struct Grasp { uint32_t hash; int32_t side, id, label; bool primary; float rel[16]; };
struct Frame { int32_t step, avatar, side, active; float grab; float m[16]; };

struct Engine
{
    float unit = 1.0f;
    long step = 0;
    std::map<int32_t, Obj> objects;
    std::set<int32_t> hidden;
    std::vector<int32_t> inRange, justReleased, justIndirectlyReleased;
    std::map<int32_t, Avatar> avatars;
    std::map<std::pair<int32_t, int32_t>, Hand> hands;   // (avatarID, side)
    // settings
    int32_t interactionType = 0, synthesisMethod = 0, graspSelectionMethod = 0;
    float throwVel = 2.0f, throwAng = 1.0f, rotThreshold = 0, posThreshold = 0, posWeight = 1, rotWeight = 0;
    float pushAngle = 0, gestureDuration = 0, graspDelay = 0, releaseDelay = 0, translateSpeed = 120;
    bool formingPushGesture = false;
    std::map<std::pair<int32_t, int32_t>, std::vector<float>> limbOffsets;   // (side, finger)
    std::map<int32_t, float> interpolation;
    // recording and replay
    bool recording = false, replaySuccess = false;
    std::vector<Frame> recorded, playback;
    // grasp DB
    std::vector<Grasp> grasps;
    int32_t nextGraspId = 1;
    std::map<int32_t, std::vector<float>> rootBoxes; // mesh boxes fitted before objects register
};
static Engine E;
static void (*g_debug)(const char*) = nullptr;
static std::string g_debugFile, g_debugPath;
static Rec** g_pool = nullptr;
static int32_t g_poolSize = 0;

static void message(const char* level, const char* fmt, ...)
{
    char text[512];
    int n = std::snprintf(text, sizeof(text), "%s: ", level);
    va_list args;
    va_start(args, fmt);
    std::vsnprintf(text + n, sizeof(text) - n, fmt, args);
    va_end(args);
    if (g_debug) g_debug(text);
    if (!g_debugPath.empty() && !g_debugFile.empty())
    {
        std::ofstream f(g_debugPath + "/" + g_debugFile, std::ios::app);
        f << text << "\n";
    }
}

static Obj* findObject(int32_t id)
{
    auto it = E.objects.find(id);
    return it == E.objects.end() ? nullptr : &it->second;
}
static Avatar* findAvatar(int32_t id)
{
    auto it = E.avatars.find(id);
    return it == E.avatars.end() ? nullptr : &it->second;
}
static Hand* findHand(int32_t avatarID, int32_t side)
{
    if (!findAvatar(avatarID) || (side != kLeft && side != kRight)) return nullptr;
    return &E.hands[{ avatarID, side }];
}
static Bone* findBone(Avatar& a, int32_t id)
{
    for (Bone& b : a.bones)
        if (b.id == id) return &b;
    return nullptr;
}
static int32_t otherSide(int32_t side) { return side == kLeft ? kRight : side == kRight ? kLeft : side; }

API void vgsTransformDataListCreate(void* list, int32_t n)
{
    Rec** l = static_cast<Rec**>(list);
    for (int32_t i = 0; l && i < n; ++i) l[i] = new Rec();
    g_pool = l;
    g_poolSize = l ? n : 0;
}

// ---------------------------------------------------------------------------------------------
// Object poses: world poses, scale carried in row 3, zero poses and joint motion
// ---------------------------------------------------------------------------------------------
static void storeWorld(Obj& o, const float* m)
{
    std::memcpy(o.world, m, sizeof(float) * 16);
    if (m[15] == 0.0f && (m[3] != 0 || m[7] != 0 || m[11] != 0))
    {
        o.scale[0] = std::fabs(m[3]); o.scale[1] = m[7]; o.scale[2] = m[11];
        o.world[3] = o.world[7] = o.world[11] = 0; o.world[15] = 1;
    }
}
// Local pose of a world pose under the object's registered parent (Unity's scaled parent space).
static bool toLocal(const Obj& o, const float* world, float* local)
{
    Pose w = toPose(world);
    const Obj* p = o.parent == -1 ? nullptr : findObject(o.parent);
    if (o.parent != -1 && !p) return false;
    if (p)
    {
        Pose pw = toPose(p->world), ip = inverse(pw);
        Pose l = compose(ip, w);
        for (int i = 0; i < 3; ++i) l.t[i] /= (p->scale[i] != 0 ? p->scale[i] : 1.0f);
        w = l;
    }
    fromPose(w, local);
    return true;
}
static void toWorld(const Obj& o, const float* local, float* world)
{
    Pose l = toPose(local);
    const Obj* p = o.parent == -1 ? nullptr : findObject(o.parent);
    if (p)
    {
        for (int i = 0; i < 3; ++i) l.t[i] *= p->scale[i];
        l = compose(toPose(p->world), l);
    }
    fromPose(l, world);
}
static void setZeroPose(Obj& o)
{
    std::memcpy(o.zeroWorld, o.world, sizeof(o.world));
    if (!toLocal(o, o.world, o.zeroLocal)) std::memcpy(o.zeroLocal, o.world, sizeof(o.world));
    o.state1 = o.state2 = 0;
}
static V3 unityVec(const float* v) { return { -v[0], v[1], v[2] }; } // native vectors have x negated
static bool isJointed(int32_t type) { return type == kRevolute || type == kPrismatic || type == kPlanar || type == kCone; }
static float clampTo(float v, float lo, float hi, const Joint& j)
{
    if (j.motion != kMotionLimited || lo > hi) return v;
    return std::min(std::max(v, lo), hi);
}
// Joint motion in the object's zero frame for states s1 (and s2 for planar joints).
static Pose jointMotion(const Joint& j, float s1, float s2)
{
    V3 axis = norm(unityVec(j.axis)), pivot = unityVec(j.pivot);
    if (j.type == kPrismatic) return translation(mul(axis, s1));
    if (j.type == kPlanar) return translation(add(mul(axis, s1), mul(norm(unityVec(j.axis2)), s2)));
    if (j.type == kRevolute || j.type == kCone)
    {
        Pose m = compose(translation(pivot), compose(rotationAbout(axis, s1), translation(mul(pivot, -1))));
        return j.type == kRevolute ? compose(translation(mul(axis, j.screw * s1)), m) : m;
    }
    return translation({ 0, 0, 0 });
}
// Clamps the states to the limits and moves the object to them (local and world pose).
static void applyJointState(Obj& o, float s1, float s2)
{
    o.state1 = clampTo(s1, o.cur.range[0], o.cur.range[1], o.cur);
    o.state2 = o.cur.type == kPlanar ? clampTo(s2, o.cur.velocity, o.cur.screw, o.cur) : s2;
    float local[16];
    fromPose(compose(toPose(o.zeroLocal), jointMotion(o.cur, o.state1, o.state2)), local);
    toWorld(o, local, o.world);
    o.dirty = true;
}
// The joint state that brings the grasp point (wrist in the object's frame) closest to the wrist.
static void followWristOnJoint(Obj& o, const Pose& wrist, const Pose& rel)
{
    float zw[16];
    toWorld(o, o.zeroLocal, zw);
    V3 w = pos(compose(inverse(toPose(zw)), wrist)), g = pos(rel);
    V3 axis = norm(unityVec(o.cur.axis));
    float s1 = o.state1, s2 = o.state2;
    if (o.cur.type == kPrismatic) s1 = dot(axis, sub(w, g));
    else if (o.cur.type == kPlanar) { s1 = dot(axis, sub(w, g)); s2 = dot(norm(unityVec(o.cur.axis2)), sub(w, g)); }
    else
    {
        V3 p = unityVec(o.cur.pivot), a = sub(g, p), b = sub(w, p);
        a = sub(a, mul(axis, dot(axis, a)));
        b = sub(b, mul(axis, dot(axis, b)));
        if (dot(a, a) > 1e-8f && dot(b, b) > 1e-8f) s1 = std::atan2(dot(axis, cross(a, b)), dot(a, b));
    }
    applyJointState(o, s1, s2);
}

// ---------------------------------------------------------------------------------------------
// B. Lifecycle and debug
// ---------------------------------------------------------------------------------------------
API void vgsSetDebugFunction(void (*fp)(const char*)) { g_debug = fp; }
API void vgsSetDebugFile(const char* f) { g_debugFile = f ? f : ""; }
API void vgsSetDebugPath(const char* p) { g_debugPath = p ? p : ""; }
API int32_t vgsInitialize(float unitInMeters)
{
    E = Engine();
    E.unit = unitInMeters;
    return SUCCESS;
}
API void vgsRelease() { E = Engine(); }
API int32_t vgsSaveScene(const char* file)
{
    if (!file) return ARGUMENT_ERROR;
    std::ofstream f(file);
    if (!f) return ARGUMENT_ERROR;
    for (auto& kv : E.objects)
    {
        const Obj& o = kv.second;
        f << "object " << o.id << " " << o.parent << " " << o.name << " " << o.hash << " " << o.cur.type;
        for (float v : o.world) f << " " << v;
        f << "\n";
    }
    for (auto& kv : E.avatars) f << "avatar " << kv.first << " " << kv.second.bones.size() << "\n";
    return SUCCESS;
}

// ---------------------------------------------------------------------------------------------
// C. Objects
// ---------------------------------------------------------------------------------------------
API uint32_t vgsGetObjectHash(void* t, const float* v, uint32_t nv, const int32_t* tri, uint32_t ntri, uint32_t stride)
{
    // FNV-1a over the mesh (vertices rounded to 0.1 mm, triangle indices) and the scale in row 3.
    uint32_t h = 2166136261u;
    auto feed = [&h](int64_t x) { for (int i = 0; i < 8; ++i) { h ^= (uint8_t)(x >> (8 * i)); h *= 16777619u; } };
    if (stride < 3) stride = 3;
    for (uint32_t i = 0; v && i < nv; ++i)
        for (int k = 0; k < 3; ++k) feed((int64_t)std::llround(v[i * stride + k] * 10000.0));
    for (uint32_t i = 0; tri && i < 3 * ntri; ++i) feed(tri[i]);
    if (t && R(t)->m[15] == 0.0f)
        for (int k : { 3, 7, 11 }) feed((int64_t)std::llround(std::fabs(R(t)->m[k]) * 10000.0));
    return h == 0 ? 1u : h;
}
static void meshBox(const float* v, uint32_t nv, uint32_t stride, float* box)
{
    if (stride < 3) stride = 3;
    for (int k = 0; k < 3; ++k) { box[k] = nv ? v[k] : 0; box[3 + k] = nv ? v[k] : 0; }
    for (uint32_t i = 0; i < nv; ++i)
        for (int k = 0; k < 3; ++k)
        {
            box[k] = std::min(box[k], v[i * stride + k]);
            box[3 + k] = std::max(box[3 + k], v[i * stride + k]);
        }
}
API int32_t vgsFitRootBoxForUnbakedObject(void* t, const float* v, uint32_t nv, const int32_t*, uint32_t, uint32_t stride, int32_t)
{
    if (!t || (!v && nv)) return NULLPTR_ARGUMENT;
    std::vector<float> box(6);
    meshBox(v, nv, stride, box.data());
    E.rootBoxes[R(t)->id] = box;
    if (Obj* o = findObject(R(t)->id)) std::copy(box.begin(), box.end(), o->box);
    return SUCCESS;
}
API int32_t vgsExportOBJ(void* t, const float* v, uint32_t nv, const int32_t* tri, uint32_t ntri, uint32_t stride, int32_t flipPoly, int32_t withHash)
{
    if (!t) return NULLPTR_ARGUMENT;
    std::string file = (g_debugPath.empty() ? std::string(".") : g_debugPath) + "/" +
                       (R(t)->name.empty() ? std::to_string(R(t)->id) : R(t)->name) + ".obj";
    std::ofstream f(file);
    if (!f) return ARGUMENT_ERROR;
    if (withHash) f << "# hash " << vgsGetObjectHash(t, v, nv, tri, ntri, stride) << "\n";
    if (stride < 3) stride = 3;
    for (uint32_t i = 0; v && i < nv; ++i) f << "v " << v[i * stride] << " " << v[i * stride + 1] << " " << v[i * stride + 2] << "\n";
    for (uint32_t i = 0; tri && i < ntri; ++i)
    {
        int a = tri[3 * i] + 1, b = tri[3 * i + 1] + 1, c = tri[3 * i + 2] + 1;
        if (flipPoly) std::swap(b, c);
        f << "f " << a << " " << b << " " << c << "\n";
    }
    return SUCCESS;
}
static void upsertObject(const Rec& r)
{
    Obj& o = E.objects[r.id];
    o.id = r.id; o.parent = r.parent; o.name = r.name; o.hash = r.hash;
    o.interaction = r.interaction; o.synthesis = r.synthesis; o.throwVel = r.throwVel; o.throwAng = r.throwAng;
    o.cur = r.joint; o.orig = r.joint;
    storeWorld(o, r.m);
    setZeroPose(o);
    std::memcpy(o.origZeroWorld, o.zeroWorld, sizeof(o.zeroWorld));
    std::memcpy(o.origZeroLocal, o.zeroLocal, sizeof(o.zeroLocal));
    auto box = E.rootBoxes.find(r.id);
    if (box != E.rootBoxes.end()) std::copy(box->second.begin(), box->second.end(), o.box);
}
API int32_t vgsRegisterObjects(void* transforms, uint32_t n)
{
    Rec** l = static_cast<Rec**>(transforms);
    if (!l && n) return NULLPTR_ARGUMENT;
    for (uint32_t i = 0; i < n; ++i)
        if (l[i]) upsertObject(*l[i]);
    return SUCCESS;
}
API int32_t vgsRegisterObjectsOnline(void* transforms, uint32_t n) { return vgsRegisterObjects(transforms, n); }
static void releaseFromHands(int32_t objectID)
{
    for (auto& kv : E.hands)
    {
        Hand& h = kv.second;
        if (h.held == objectID)
        {
            h.held = -1;
            h.mode = kModeEmpty;
        }
        if (h.selected == objectID) h.selected = -1;
    }
}
API int32_t vgsDeleteObjectAndDownstream(int32_t id)
{
    if (!findObject(id)) return INVALID_OBJECT;
    std::set<int32_t> doomed{ id };
    for (bool grown = true; grown;)
    {
        grown = false;
        for (auto& kv : E.objects)
            if (!doomed.count(kv.first) && doomed.count(kv.second.parent)) { doomed.insert(kv.first); grown = true; }
    }
    for (int32_t d : doomed)
    {
        releaseFromHands(d);
        E.objects.erase(d);
        E.hidden.erase(d);
    }
    return SUCCESS;
}
API int32_t vgsSetObjectPoseAndParent(void* t, int32_t skipLinked, int32_t onlyGlobal)
{
    if (!t) return NULLPTR_ARGUMENT;
    Obj* o = findObject(R(t)->id);
    if (!o) return INVALID_OBJECT;
    (void)skipLinked;
    if (!onlyGlobal) o->parent = R(t)->parent;
    storeWorld(*o, R(t)->m);
    // A jointed object held at a joint state by vgsSetObjectJointState stays at that state.
    if (o->poseExternal && isJointed(o->cur.type)) applyJointState(*o, o->state1, o->state2);
    return SUCCESS;
}
API int32_t vgsSetPhysicalObject(int32_t id, int32_t physical)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->physical = physical != 0;
    return SUCCESS;
}
API int32_t vgsUpdateLinkedObjects()
{
    // Links are the parent ids, which are always current here; a held physical object's target
    // pose is recomputed from the wrist on every step.
    return SUCCESS;
}
API int32_t vgsIsObjectInteractable(int32_t id, int32_t)
{
    return findObject(id) ? 1 : 0;
}
API int32_t vgsCreateExternalJoint(int32_t id, int32_t isRoot, int32_t type, float cx, float cy, float cz, float ax, float ay, float az)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    (void)isRoot;
    o->hasExternalJoint = true;
    o->externalJointType = type;
    float j[6] = { cx, cy, cz, ax, ay, az };
    std::copy(j, j + 6, o->externalJoint);
    return SUCCESS;
}
API int32_t vgsDeleteExternalJoint(int32_t id)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!o->hasExternalJoint) return INVALID_TARGET;
    o->hasExternalJoint = false;
    return SUCCESS;
}
API int32_t vgsSetHiddenObjects(const int32_t* ids, uint32_t n)
{
    if (!ids && n) return NULLPTR_ARGUMENT;
    E.hidden.clear();
    for (uint32_t i = 0; i < n; ++i) E.hidden.insert(ids[i]);
    return SUCCESS;
}
API int32_t vgsSetObjectsInHandRange(const int32_t* ids, uint32_t n)
{
    if (!ids && n) return NULLPTR_ARGUMENT;
    E.inRange.assign(ids, ids + n);
    return SUCCESS;
}
// Objects whose pose the engine changed (held or jointed), non-physical ones only.
static std::vector<Obj*> movedObjects()
{
    std::vector<Obj*> moved;
    for (auto& kv : E.objects)
        if (kv.second.dirty && !kv.second.physical && !E.hidden.count(kv.first)) moved.push_back(&kv.second);
    if ((int32_t)moved.size() > g_poolSize) moved.resize(g_poolSize);
    return moved;
}
API int32_t vgsGetObjectTransformsCount(int32_t mode) { (void)mode; return (int32_t)movedObjects().size(); }
API int32_t vgsGetObjectTransforms(void* pool, int32_t mode)
{
    (void)mode;
    Rec** l = static_cast<Rec**>(pool);
    std::vector<Obj*> moved = movedObjects();
    if (!l) return 0;
    for (size_t i = 0; i < moved.size(); ++i)
    {
        if (!l[i]) continue;
        l[i]->id = moved[i]->id;
        l[i]->parent = moved[i]->parent;
        std::memcpy(l[i]->m, moved[i]->world, sizeof(float) * 16);
        moved[i]->dirty = false;
    }
    return (int32_t)moved.size();
}
API int32_t vgsGetPhysicalObjectTargetPose(int32_t id, void* out)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!o->hasTarget || !out) return INVALID_TARGET;
    R(out)->id = id;
    R(out)->parent = o->parent;
    std::memcpy(R(out)->m, o->target, sizeof(float) * 16);
    return SUCCESS;
}
static int32_t takeList(std::vector<int32_t>& list, int32_t* out)
{
    int32_t n = (int32_t)list.size();
    if (out) std::copy(list.begin(), list.end(), out);
    list.clear();
    return n;
}
API int32_t vgsGetJustReleasedObjectsCount() { return (int32_t)E.justReleased.size(); }
API int32_t vgsGetJustReleasedObjects(int32_t* out) { return takeList(E.justReleased, out); }
API int32_t vgsGetJustIndirectlyReleasedObjectsCount() { return (int32_t)E.justIndirectlyReleased.size(); }
API int32_t vgsGetJustIndirectlyReleasedObjects(int32_t* out) { return takeList(E.justIndirectlyReleased, out); }

// ---------------------------------------------------------------------------------------------
// D. Avatars and bones
// ---------------------------------------------------------------------------------------------
static std::string lower(std::string s)
{
    for (char& c : s) c = (char)std::tolower((unsigned char)c);
    return s;
}
static int32_t sideOfName(const std::string& name)
{
    std::string n = lower(name);
    if (n.find("left") != std::string::npos) return kLeft;
    if (n.find("right") != std::string::npos) return kRight;
    std::string token;
    for (size_t i = 0; i <= n.size(); ++i)
    {
        if (i < n.size() && std::isalnum((unsigned char)n[i])) { token += n[i]; continue; }
        if (token == "l") return kLeft;
        if (token == "r") return kRight;
        token.clear();
    }
    return 0;
}
static const char* kFingerNames[5][2] = { { "thumb", "" }, { "index", "" }, { "middle", "" }, { "ring", "" }, { "pinky", "little" } };
static int fingerOfName(const std::string& name)
{
    std::string n = lower(name);
    for (int f = 0; f < 5; ++f)
        for (const char* k : kFingerNames[f])
            if (*k && n.find(k) != std::string::npos) return f;
    return -1;
}
static std::vector<int32_t> childrenOf(const Avatar& a, int32_t id)
{
    std::vector<int32_t> c;
    for (const Bone& b : a.bones)
        if (b.parent == id && b.id != id) c.push_back(b.id);
    return c;
}
// Wrist of a side: a SetBone tag, else a bone named wrist/hand with a side token, else a bone with
// four or more child chains (side by name, else by which side of the avatar it lies on).
static int32_t wristOf(Avatar& a, int32_t side)
{
    auto tag = a.boneTags.find({ side, kWrist });
    if (tag != a.boneTags.end()) return tag->second;
    for (const char* key : { "wrist", "hand" })
        for (const Bone& b : a.bones)
        {
            std::string n = lower(b.name);
            if (n.find(key) != std::string::npos && fingerOfName(b.name) < 0 && sideOfName(b.name) == side) return b.id;
        }
    for (const Bone& b : a.bones)
        if (childrenOf(a, b.id).size() >= 4)
        {
            int32_t s = sideOfName(b.name);
            if (s == 0) s = b.m[12] < 0 ? kLeft : kRight;
            if (s == side) return b.id;
        }
    return -1;
}
// Finger bone: a SetFingerBone tag, else the finger-th child chain of the wrist (by finger names,
// else in order), bone steps down that chain.
static int32_t fingerBoneOf(Avatar& a, int32_t side, int32_t finger, int32_t bone)
{
    auto tag = a.fingerTags.find({ side, finger, bone });
    if (tag != a.fingerTags.end()) return tag->second;
    int32_t wrist = wristOf(a, side);
    if (wrist == -1 || finger < 0 || finger > 4 || bone < 0) return -1;
    std::vector<int32_t> chains = childrenOf(a, wrist);
    int32_t root = -1;
    for (int32_t c : chains)
        if (fingerOfName(findBone(a, c)->name) == finger) root = c;
    if (root == -1 && finger < (int32_t)chains.size()) root = chains[finger];
    for (int32_t i = 0; root != -1 && i < bone; ++i)
    {
        std::vector<int32_t> next = childrenOf(a, root);
        root = next.empty() ? -1 : next[0];
    }
    return root;
}
static bool wristPose(Avatar& a, int32_t side, Pose& p)
{
    Bone* b = findBone(a, wristOf(a, side));
    if (!b) return false;
    p = toPose(b->m);
    return true;
}
static void copyBones(Avatar& a, void* transforms, uint32_t n)
{
    Rec** l = static_cast<Rec**>(transforms);
    for (uint32_t i = 0; l && i < n; ++i)
        if (l[i])
            if (Bone* b = findBone(a, l[i]->id)) std::memcpy(b->m, l[i]->m, sizeof(float) * 16);
}
static void writeBones(Avatar& a, void* transforms, uint32_t n)
{
    Rec** l = static_cast<Rec**>(transforms);
    for (uint32_t i = 0; l && i < n; ++i)
        if (l[i])
            if (Bone* b = findBone(a, l[i]->id)) std::memcpy(l[i]->m, b->m, sizeof(float) * 16);
}
API int32_t vgsRegisterAvatarFromData(int32_t avatarID, int32_t urdf, void* joints, uint32_t nJoints, void* meshTransform,
                                      const float* v, uint32_t nv, const int32_t* tri, uint32_t ntri, uint32_t stride, int32_t flipPoly)
{
    Rec** l = static_cast<Rec**>(joints);
    if (!l || nJoints == 0) return INVALID_RIG;
    (void)meshTransform; (void)v; (void)nv; (void)tri; (void)ntri; (void)stride; (void)flipPoly;
    Avatar& a = E.avatars[avatarID];
    a = Avatar();
    a.urdf = urdf;
    for (uint32_t i = 0; i < nJoints; ++i)
    {
        if (!l[i]) continue;
        Bone b{ l[i]->id, l[i]->parent, l[i]->name, {} };
        std::memcpy(b.m, l[i]->m, sizeof(b.m));
        a.bones.push_back(b);
    }
    return SUCCESS;
}
API int32_t vgsRegisterSkinClusterFromData(int32_t avatarID, int32_t jointID, const int32_t* idx, const float* w, int32_t n)
{
    Avatar* a = findAvatar(avatarID);
    if (!a || !findBone(*a, jointID) || n < 0 || (n > 0 && (!idx || !w))) return SKIN_CLUSTER_FAILED;
    for (int32_t i = 0; i < n; ++i)
        if (idx[i] < 0 || w[i] < 0.0f || w[i] > 1.0f) return SKIN_CLUSTER_FAILED;
    a->skin[jointID] = { std::vector<int32_t>(idx, idx + n), std::vector<float>(w, w + n) };
    return SUCCESS;
}
API int32_t vgsCompleteAvatarRegistration(int32_t avatarID, int32_t inputType, int32_t isRemote, int32_t saveDebug, void* urdfProto, int32_t mirror)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    (void)saveDebug; (void)urdfProto;
    if (wristOf(*a, kLeft) == -1 && wristOf(*a, kRight) == -1) return INVALID_RIG;
    a->inputType = inputType;
    a->remote = isRemote != 0;
    a->mirror = mirror != 0;
    a->complete = true;
    for (int32_t side : { kLeft, kRight })
        if (wristOf(*a, side) != -1) findHand(avatarID, side);
    return SUCCESS;
}
API int32_t vgsSetAvatarMirrorHandControl(int32_t avatarID, int32_t mirror)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->mirror = mirror != 0;
    return SUCCESS;
}
API int32_t vgsUnRegisterAvatar(int32_t avatarID)
{
    if (!findAvatar(avatarID)) return UNKNOWN_AVATAR;
    for (int32_t side : { kLeft, kRight })
    {
        auto h = E.hands.find({ avatarID, side });
        if (h != E.hands.end() && h->second.held != -1) return AVATAR_BLOCKED;
    }
    E.avatars.erase(avatarID);
    E.hands.erase({ avatarID, kLeft });
    E.hands.erase({ avatarID, kRight });
    return SUCCESS;
}
static int32_t writeBone(Avatar& a, int32_t id, void* out)
{
    Bone* b = findBone(a, id);
    if (!b) return INVALID_LIMB;
    if (!out) return NULLPTR_ARGUMENT;
    R(out)->id = b->id;
    R(out)->parent = b->parent;
    R(out)->name = b->name;
    std::memcpy(R(out)->m, b->m, sizeof(float) * 16);
    return SUCCESS;
}
API int32_t vgsGetBone(int32_t avatarID, int32_t side, int32_t boneType, void* out)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    auto tag = a->boneTags.find({ side, boneType });
    return writeBone(*a, tag != a->boneTags.end() ? tag->second : boneType == kWrist ? wristOf(*a, side) : -1, out);
}
API int32_t vgsGetFingerBone(int32_t avatarID, int32_t side, int32_t finger, int32_t bone, void* out)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    return writeBone(*a, fingerBoneOf(*a, side, finger, bone), out);
}
API int32_t vgsSetBone(int32_t avatarID, int32_t side, int32_t boneType, int32_t limbID)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (!findBone(*a, limbID)) return INVALID_LIMB;
    a->boneTags[{ side, boneType }] = limbID;
    return SUCCESS;
}
API int32_t vgsSetFingerBone(int32_t avatarID, int32_t side, int32_t finger, int32_t bone, int32_t limbID)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (!findBone(*a, limbID)) return INVALID_LIMB;
    a->fingerTags[{ side, finger, bone }] = limbID;
    return SUCCESS;
}
API int32_t vgsAnalyzeManualMappedHands(int32_t avatarID)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    return (a->boneTags.count({ kLeft, kWrist }) || a->boneTags.count({ kRight, kWrist })) ? SUCCESS : INVALID_RIG;
}
API int32_t vgsGetTransforms(int32_t avatarID, void* transforms, uint32_t n)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    writeBones(*a, transforms, n);
    return SUCCESS;
}

// ---------------------------------------------------------------------------------------------
// E. Sensors and hand input
// ---------------------------------------------------------------------------------------------
API int32_t vgsCreateSensor(int32_t avatarID, int32_t type1, int32_t type2, int32_t side)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->hasSensor = true;
    a->sensor1 = type1; a->sensor2 = type2; a->sensorSide = side;
    return SUCCESS;
}
static int32_t setSensorMatrix(int32_t avatarID, int32_t type, void* t, bool origin)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (!t) return NULLPTR_ARGUMENT;
    (origin ? a->origin : a->offset)[type].assign(R(t)->m, R(t)->m + 16);
    return SUCCESS;
}
API int32_t vgsSetSensorOrigin(int32_t avatarID, int32_t type, void* t) { return setSensorMatrix(avatarID, type, t, true); }
API int32_t vgsSetSensorLocalOffset(int32_t avatarID, int32_t type, void* t) { return setSensorMatrix(avatarID, type, t, false); }
API int32_t vgsSetSensorActive(int32_t avatarID, int32_t side, int32_t active)
{
    Avatar* a = findAvatar(avatarID);
    Hand* h = a ? findHand(avatarID, a->mirror ? otherSide(side) : side) : nullptr;
    if (!a) return UNKNOWN_AVATAR;
    if (!h) return ARGUMENT_ERROR;
    h->active = active != 0;
    return SUCCESS;
}
API int32_t vgsSetExternalGrabStrength(int32_t avatarID, int32_t side, float v)
{
    Avatar* a = findAvatar(avatarID);
    Hand* h = a ? findHand(avatarID, a->mirror ? otherSide(side) : side) : nullptr;
    if (!a) return UNKNOWN_AVATAR;
    if (!h) return ARGUMENT_ERROR;
    h->grab = std::min(std::max(v, 0.0f), 1.0f);
    h->input = true;
    return SUCCESS;
}
API int32_t vgsSetExternalAvatarPoses(int32_t avatarID, void* transforms, uint32_t n, int32_t setFingers)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    (void)setFingers;
    copyBones(*a, transforms, n);
    // A tracked hand's wrist lands at the sensor pose moved by the sensor's local offset (the
    // inverse of vgsGetSensorPose); its fingers go along.
    auto offset = a->offset.find(a->sensor1);
    for (int32_t side : { kLeft, kRight })
    {
        Hand* h = findHand(avatarID, side);
        Bone* w = findBone(*a, wristOf(*a, side));
        if (offset == a->offset.end() || !h || !h->input || !w) continue;
        Pose in = toPose(w->m);
        Pose d = compose(compose(in, toPose(offset->second.data())), inverse(in));
        for (std::vector<int32_t> todo{ w->id }; !todo.empty();)
        {
            Bone* b = findBone(*a, todo.back());
            todo.pop_back();
            fromPose(compose(d, toPose(b->m)), b->m);
            for (int32_t c : childrenOf(*a, b->id)) todo.push_back(c);
        }
    }
    return SUCCESS;
}
API int32_t vgsIsMissingSensorData(int32_t avatarID, int32_t side)
{
    Hand* h = findHand(avatarID, side);
    return (!h || !h->input) ? 1 : 0;
}
API float vgsGetGrabStrength(int32_t avatarID, int32_t side)
{
    Hand* h = findHand(avatarID, side);
    return h ? h->grab : 0.0f;
}
API float vgsGetGrabStrengthVelocity(int32_t avatarID, int32_t side)
{
    Hand* h = findHand(avatarID, side);
    return h ? h->grabVel : 0.0f;
}
API float vgsGetGrabStrengthFromHand(int32_t wristID)
{
    for (auto& kv : E.avatars)
        for (int32_t side : { kLeft, kRight })
            if (wristOf(kv.second, side) == wristID) return vgsGetGrabStrength(kv.first, side);
    return 0.0f;
}
API int32_t vgsGetSensorPose(int32_t avatarID, int32_t side, int32_t absolute, void* out)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    Pose wrist;
    if (!wristPose(*a, side, wrist)) return INVALID_LIMB;
    if (!out) return NULLPTR_ARGUMENT;
    // The sensor sits at the wrist moved back by the sensor's local offset, relative to the
    // sensor origin unless the absolute pose is asked for.
    auto offset = a->offset.find(a->sensor1);
    Pose p = offset != a->offset.end() ? compose(wrist, inverse(toPose(offset->second.data()))) : wrist;
    auto origin = a->origin.find(a->sensor1);
    if (!absolute && origin != a->origin.end()) p = compose(inverse(toPose(origin->second.data())), p);
    fromPose(p, R(out)->m);
    R(out)->id = wristOf(*a, side);
    return SUCCESS;
}
static int32_t firstAvatars(bool replay, int32_t* left, int32_t* right)
{
    bool found = false;
    for (int32_t side : { kLeft, kRight })
        for (auto& kv : E.avatars)
        {
            Avatar& a = kv.second;
            if (!a.hasSensor || a.byRecorded != replay || (!replay && a.remote) || wristOf(a, side) == -1) continue;
            int32_t* slot = side == kLeft ? left : right;
            if (slot) *slot = kv.first;
            found = true;
            break;
        }
    return found ? SUCCESS : INVALID_AVATAR;
}
API int32_t vgsGetSensorControlledAvatarID(int32_t* left, int32_t* right) { return firstAvatars(false, left, right); }
API int32_t vgsGetReplayAvatarID(int32_t* left, int32_t* right) { return firstAvatars(true, left, right); }
static int32_t setCalibration(int32_t avatarID, int32_t enabled, bool fingers)
{
    Avatar* a = findAvatar(avatarID);
    if (!a)
    {
        message("Error", "calibration mode: avatar %d is not registered", avatarID);
        return UNKNOWN_AVATAR;
    }
    (fingers ? a->fingerCalibration : a->calibration) = enabled != 0;
    message("Info", "%s calibration mode %s on avatar %d", fingers ? "finger" : "hand", enabled ? "started" : "stopped", avatarID);
    return SUCCESS;
}
API int32_t vgsSetSensorControlProfile(int32_t avatarID, int32_t type, int32_t pos, int32_t rot, int32_t finger, int32_t grasp)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->controlProfile[type] = (pos ? 1 : 0) | (rot ? 2 : 0) | (finger ? 4 : 0) | (grasp ? 8 : 0);
    return SUCCESS;
}
static int32_t storeFilter(int32_t avatarID, bool strength, double p, double r, double q)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (p < 0 || r < 0 || q < 0) return ARGUMENT_ERROR;
    double* f = strength ? a->strengthFilter : a->positionFilter;
    f[0] = p; f[1] = r; f[2] = q;
    return SUCCESS;
}
API int32_t vgsSetLimbPositionOffset(int32_t side, int32_t finger, float x, float y, float z)
{
    if (side != kLeft && side != kRight) return ARGUMENT_ERROR;
    E.limbOffsets[{ side, finger }] = { x, y, z };
    return SUCCESS;
}
API int32_t vgsSetCalibrationMode(int32_t avatarID, int32_t enabled) { return setCalibration(avatarID, enabled, false); }
API int32_t vgsSetFingerCalibrationMode(int32_t avatarID, int32_t enabled) { return setCalibration(avatarID, enabled, true); }

// ---------------------------------------------------------------------------------------------
// F. Hand status and grasping
// ---------------------------------------------------------------------------------------------
static float selectionWeight(int32_t avatarID, const Obj& o)
{
    if (E.hidden.count(o.id)) return 0.0f;
    Avatar* a = findAvatar(avatarID);
    if (a)
    {
        auto w = a->weights.find(o.id);
        if (w != a->weights.end()) return w->second;
    }
    return o.weight;
}
// Squared distance from the wrist to the centre of the object's bounds less the squared
// half-diagonal, as the C# range test measures it (the mesh box if one was fitted, else a unit cube).
static float reach(const Obj& o, V3 wrist)
{
    bool hasBox = o.box[3] > o.box[0] || o.box[4] > o.box[1] || o.box[5] > o.box[2];
    V3 half = { 0.5f, 0.5f, 0.5f }, mid = { 0, 0, 0 };
    if (hasBox)
    {
        half = { (o.box[3] - o.box[0]) / 2, (o.box[4] - o.box[1]) / 2, (o.box[5] - o.box[2]) / 2 };
        mid = { (o.box[3] + o.box[0]) / 2, (o.box[4] + o.box[1]) / 2, (o.box[5] + o.box[2]) / 2 };
    }
    V3 s = { o.scale[0], o.scale[1], o.scale[2] };
    half = { half.x * s.x, half.y * s.y, half.z * s.z };
    Pose p = toPose(o.world);
    V3 centre = add(pos(p), rot(p, { mid.x * s.x, mid.y * s.y, mid.z * s.z }));
    V3 d = sub(wrist, centre);
    return dot(d, d) - dot(half, half);
}
static int32_t nearestSelectable(int32_t avatarID, V3 wrist)
{
    int32_t best = -1;
    float bestReach = kHandRange;
    for (int32_t id : E.inRange)
    {
        Obj* o = findObject(id);
        if (!o || selectionWeight(avatarID, *o) <= 0.0f) continue;
        float r = reach(*o, wrist);
        if (r < bestReach) { bestReach = r; best = id; }
    }
    return best;
}
// The nearest registered ancestor that moves on a joint.
static int32_t upstreamMovable(int32_t id)
{
    Obj* o = findObject(id);
    for (Obj* p = o ? findObject(o->parent) : nullptr; p; p = findObject(p->parent))
        if (isJointed(p->cur.type)) return p->id;
    return -1;
}
static bool heldElsewhere(int32_t objectID, const Hand* self)
{
    for (auto& kv : E.hands)
        if (&kv.second != self && kv.second.held == objectID) return true;
    return false;
}
// Puts the object in the hand. The hand's current grasp becomes the object's DB grasp for that
// side (a primary one first); a jump moves the object onto that grasp, otherwise the object keeps
// its pose relative to the wrist.
static void take(Hand& h, int32_t side, Obj& o, const Pose& wrist, bool jump)
{
    h.held = h.selected = o.id;
    h.upstream = upstreamMovable(o.id);
    fromPose(compose(inverse(toPose(o.world)), wrist), h.rel);
    h.liftY = o.world[13];
    const Grasp* pick = nullptr;
    for (const Grasp& g : E.grasps)
        if (g.hash == o.hash && g.side == side && g.label != kLabelDisabled && (!pick || (g.primary && !pick->primary))) pick = &g;
    h.currentGrasp = pick ? pick->id : -1;
    if (jump && pick) std::memcpy(h.rel, pick->rel, sizeof(h.rel));
}
static void releaseHand(Hand& h)
{
    if (h.held == -1) return;
    if (h.upstream != -1) E.justIndirectlyReleased.push_back(h.upstream);
    // The object is fully released when its last hand lets go.
    if (!heldElsewhere(h.held, &h))
    {
        E.justReleased.push_back(h.held);
        if (Obj* o = findObject(h.held)) o->hasTarget = false;
    }
    h.held = -1;
    h.upstream = -1;
}
// Moves a held object with the wrist: non-physical objects directly, physical ones get a target
// pose, jointed ones follow along their joint, fixed ones stay.
static void carry(Hand& h, Obj& o, const Pose& wrist)
{
    Pose target = compose(wrist, inverse(toPose(h.rel)));
    if (isJointed(o.cur.type))
    {
        if (!o.poseExternal) followWristOnJoint(o, wrist, toPose(h.rel));
        return;
    }
    if (o.cur.type == kFixed || o.cur.type == kRoot) return;
    if (o.physical)
    {
        fromPose(target, o.target);
        o.hasTarget = true;
        return;
    }
    float m[16];
    fromPose(target, m);
    std::memcpy(o.world, m, sizeof(m));
    o.dirty = true;
}
static void updateHand(int32_t avatarID, int32_t side, Hand& h)
{
    Avatar* a = findAvatar(avatarID);
    Pose wrist;
    if (!a || !wristPose(*a, side, wrist)) return;
    h.grabVel = h.grab - h.grabPrev;
    h.grabPrev = h.grab;
    if (h.held != -1 && !findObject(h.held)) { h.held = -1; h.selected = -1; }
    if (h.grab < kGrabThreshold) h.mustOpen = false;
    if (h.held != -1 && h.grab < kGrabThreshold && !h.blockRelease) releaseHand(h);
    if (h.held == -1)
    {
        h.selected = nearestSelectable(avatarID, pos(wrist));
        if (h.selected != -1 && h.grab >= kGrabThreshold && !h.mustOpen) take(h, side, E.objects[h.selected], wrist, false);
    }
    if (h.held != -1) carry(h, E.objects[h.held], wrist);
}
static void updateModes()
{
    for (auto& kv : E.hands)
    {
        Hand& h = kv.second;
        // A hand that switched objects grasps the new one until the next step has been read.
        h.mode = h.held == -1 ? kModeEmpty : h.switchStep >= E.step - 1 ? kModeGrasp
               : heldElsewhere(h.held, &h) ? kModeHoldMultihand : kModeHold;
    }
}
API int32_t vgsGetInteractionMode(int32_t avatarID, int32_t side)
{
    Hand* h = findHand(avatarID, side);
    return h ? h->mode : kModeEmpty;
}
API int32_t vgsGetRelativeGraspPose(int32_t avatarID, int32_t side, void* out)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    if (h->held == -1) return INVALID_TARGET;
    if (!out) return NULLPTR_ARGUMENT;
    std::memcpy(R(out)->m, h->rel, sizeof(h->rel));
    R(out)->id = h->held;
    return SUCCESS;
}
static int32_t answerId(int32_t id, int32_t* out)
{
    if (id == -1) return INVALID_TARGET;
    if (out) *out = id;
    return SUCCESS;
}
API int32_t vgsGetSelectedObject(int32_t avatarID, int32_t side, int32_t* id)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    return answerId(h->selected, id);
}
API int32_t vgsGetSelectedObjectOnHand(int32_t wristID, int32_t* id)
{
    for (auto& kv : E.avatars)
        for (int32_t side : { kLeft, kRight })
            if (wristOf(kv.second, side) == wristID) return vgsGetSelectedObject(kv.first, side, id);
    return INVALID_LIMB;
}
API int32_t vgsGetUpstreamMovableObject(int32_t avatarID, int32_t side, int32_t* id)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    return answerId(h->held != -1 ? h->upstream : h->selected != -1 ? upstreamMovable(h->selected) : -1, id);
}
API int32_t vgsGetUpstreamMovableObjectOnObject(int32_t objectID, int32_t* id)
{
    if (!findObject(objectID)) return INVALID_OBJECT;
    return answerId(upstreamMovable(objectID), id);
}
API int32_t vgsGetPushCircle(int32_t avatarID, int32_t side, void* out)
{
    // A push circle appears on the selected object when it affords pushing (index or palm push):
    // centred on the object, radius the wrist's distance to it, in contact (parent id 1) within
    // 5 cm.
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    Obj* o = findObject(h->selected);
    Pose wrist;
    if (!o || !(o->cur.affordance & (2 | 4)) || !wristPose(E.avatars[avatarID], side, wrist)) return INVALID_TARGET;
    if (!out) return NULLPTR_ARGUMENT;
    V3 c = { o->world[12], o->world[13], o->world[14] };
    V3 d = sub(pos(wrist), c);
    float radius = std::sqrt(dot(d, d));
    std::memcpy(R(out)->m, o->world, sizeof(o->world));
    for (int i : { 0, 1, 2, 4, 5, 6, 8, 9, 10 }) R(out)->m[i] *= radius;
    R(out)->id = o->id;
    R(out)->parent = radius < 0.05f ? 1 : 0;
    return SUCCESS;
}
static int32_t putInHand(int32_t avatarID, int32_t side, int32_t objectID, bool jump)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    Hand* h = findHand(avatarID, side);
    Obj* o = findObject(objectID);
    Pose wrist;
    if (!h || !wristPose(*a, side, wrist)) return INVALID_LIMB;
    if (!o) return INVALID_OBJECT;
    if (h->held != -1 && h->held != objectID) { releaseHand(*h); h->switchStep = E.step; }
    take(*h, side, *o, wrist, jump);
    carry(*h, *o, wrist);
    updateModes();
    return SUCCESS;
}
API int32_t vgsJumpGraspObject(int32_t avatarID, int32_t side, int32_t objectID) { return putInHand(avatarID, side, objectID, true); }
API int32_t vgsSwitchObject(int32_t avatarID, int32_t side, int32_t objectID) { return putInHand(avatarID, side, objectID, false); }
API int32_t vgsForceReleaseObject(int32_t avatarID, int32_t side)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    releaseHand(*h);
    h->mustOpen = true;
    updateModes();
    return SUCCESS;
}
API int32_t vgsForceReleaseObjectFromAllHands(int32_t objectID)
{
    if (!findObject(objectID)) return INVALID_OBJECT;
    for (auto& kv : E.hands)
        if (kv.second.held == objectID) { releaseHand(kv.second); kv.second.mustOpen = true; }
    updateModes();
    return SUCCESS;
}
API int32_t vgsSetBlockRelease(int32_t avatarID, int32_t side, int32_t block)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    h->blockRelease = block != 0;
    return SUCCESS;
}
API int32_t vgsIsLiftingObject(int32_t objectID)
{
    // Held and raised more than a millimetre above where it was taken.
    Obj* o = findObject(objectID);
    if (!o) return 0;
    for (auto& kv : E.hands)
    {
        if (kv.second.held != objectID) continue;
        float y = o->hasTarget ? o->target[13] : o->world[13];
        if (y - kv.second.liftY > 0.001f) return 1;
    }
    return 0;
}
API int32_t vgsGetObjectSelectionWeight(int32_t objectID, float* w)
{
    Obj* o = findObject(objectID);
    if (!o) return INVALID_OBJECT;
    if (w) *w = E.hidden.count(objectID) ? 0.0f : o->weight;
    return SUCCESS;
}
API int32_t vgsSetObjectSelectionWeight(int32_t objectID, float w)
{
    Obj* o = findObject(objectID);
    if (!o) return INVALID_OBJECT;
    if (w < 0) return ARGUMENT_ERROR;
    o->weight = w;
    return SUCCESS;
}
API int32_t vgsGetAvatarSpecificObjectSelectionWeight(int32_t avatarID, int32_t objectID, float* w)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    Obj* o = findObject(objectID);
    if (!o) return INVALID_OBJECT;
    if (w) *w = selectionWeight(avatarID, *o);
    return SUCCESS;
}
API int32_t vgsSetAvatarSpecificObjectSelectionWeight(int32_t avatarID, int32_t objectID, float w)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (!findObject(objectID)) return INVALID_OBJECT;
    if (w < 0) return ARGUMENT_ERROR;
    a->weights[objectID] = w;
    return SUCCESS;
}
API int32_t vgsClearAvatarSpecificObjectSelectionWeights(int32_t avatarID)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->weights.clear();
    return SUCCESS;
}

// ---------------------------------------------------------------------------------------------
// G. Gestures
// ---------------------------------------------------------------------------------------------
API int32_t vgsMakeGesture(int32_t avatarID, int32_t side, int32_t gesture)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    h->gesture = gesture;
    h->hasGesture = true;
    return SUCCESS;
}
API int32_t vgsReleaseGesture(int32_t avatarID, int32_t side)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    h->hasGesture = false;
    return SUCCESS;
}
API int32_t vgsGetCurrentGesture(int32_t avatarID, int32_t side, int32_t* gesture)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? ARGUMENT_ERROR : UNKNOWN_AVATAR;
    if (h->hasGesture && gesture) *gesture = h->gesture;
    return SUCCESS;
}
API int32_t vgsSetGestureDuration(float d) { E.gestureDuration = d; return SUCCESS; }

// ---------------------------------------------------------------------------------------------
// H. Joints
// ---------------------------------------------------------------------------------------------
API int32_t vgsChangeObjectJoint(void* t)
{
    if (!t) return NULLPTR_ARGUMENT;
    Obj* o = findObject(R(t)->id);
    if (!o) return INVALID_OBJECT;
    o->cur = R(t)->joint;
    o->parent = R(t)->parent;
    storeWorld(*o, R(t)->m);
    setZeroPose(*o);
    return SUCCESS;
}
API int32_t vgsRecoverObjectJoint(int32_t id)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->cur = o->orig;
    o->dual = o->origDual; o->simWeight = o->origSimWeight; o->disc = o->origDisc; o->disc2 = o->origDisc2;
    std::memcpy(o->zeroWorld, o->origZeroWorld, sizeof(o->zeroWorld));
    std::memcpy(o->zeroLocal, o->origZeroLocal, sizeof(o->zeroLocal));
    o->state1 = o->state2 = 0;
    return SUCCESS;
}
API int32_t vgsSetOriginalObjectJointArticulation(int32_t id)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->orig = o->cur;
    o->origDual = o->dual; o->origSimWeight = o->simWeight; o->origDisc = o->disc; o->origDisc2 = o->disc2;
    std::memcpy(o->origZeroWorld, o->zeroWorld, sizeof(o->zeroWorld));
    std::memcpy(o->origZeroLocal, o->zeroLocal, sizeof(o->zeroLocal));
    return SUCCESS;
}
API int32_t vgsLimitObjectJoint(int32_t id, void* out)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!out) return NULLPTR_ARGUMENT;
    if (o->parent != -1 && !findObject(o->parent)) return INVALID_TARGET; // local pose unknown
    if (isJointed(o->cur.type)) applyJointState(*o, o->state1, o->state2);
    if (!toLocal(*o, o->world, R(out)->m)) return INVALID_TARGET;
    R(out)->id = id;
    R(out)->parent = o->parent;
    return SUCCESS;
}
API int32_t vgsSetObjectJointState(int32_t id, float s1, float s2)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!isJointed(o->cur.type)) return INVALID_TARGET;
    applyJointState(*o, s1, s2);
    o->poseExternal = true;
    return SUCCESS;
}
API float vgsGetObjectJointState(int32_t id) { Obj* o = findObject(id); return o ? o->state1 : 0.0f; }
API float vgsGetObjectSecondaryJointState(int32_t id) { Obj* o = findObject(id); return o ? o->state2 : 0.0f; }
API int32_t vgsSetObjectPoseExternally(int32_t id, int32_t external)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->poseExternal = external != 0;
    return SUCCESS;
}
API int32_t vgsGetObjectJointType(int32_t id, int32_t original, int32_t* type)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (type) *type = original ? o->orig.type : o->cur.type;
    return SUCCESS;
}
API int32_t vgsGetObjectJointConfig(int32_t id, void* out)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!out) return NULLPTR_ARGUMENT;
    R(out)->joint = o->cur;
    R(out)->id = id;
    R(out)->parent = o->parent;
    std::memcpy(R(out)->m, o->world, sizeof(o->world));
    return SUCCESS;
}
API int32_t vgsSetObjectAffordance(int32_t id, int32_t bits)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->cur.affordance = bits;
    return SUCCESS;
}
static int32_t storeStates(int32_t id, const float* s, uint32_t n, bool secondary)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!s || n < 1) return ARTICULATION_SETUP_FAILED;
    (secondary ? o->disc2 : o->disc).assign(s, s + n);
    return SUCCESS;
}
API int32_t vgsRegisterDiscreteStatesForObject(int32_t id, const float* s, uint32_t n) { return storeStates(id, s, n, false); }
API int32_t vgsRegisterSecondaryDiscreteStatesForObject(int32_t id, const float* s, uint32_t n) { return storeStates(id, s, n, true); }
static const std::vector<float>* states(int32_t id, int32_t original, bool secondary)
{
    Obj* o = findObject(id);
    if (!o) return nullptr;
    return secondary ? (original ? &o->origDisc2 : &o->disc2) : (original ? &o->origDisc : &o->disc);
}
API int32_t vgsGetObjectDiscreteStatesCount(int32_t id, int32_t original) { auto s = states(id, original, false); return s ? (int32_t)s->size() : 0; }
API int32_t vgsGetObjectSecondaryDiscreteStatesCount(int32_t id, int32_t original) { auto s = states(id, original, true); return s ? (int32_t)s->size() : 0; }
API int32_t vgsGetObjectDiscreteStates(int32_t id, int32_t original, float* out)
{
    auto s = states(id, original, false);
    if (!s) return INVALID_OBJECT;
    if (out) std::copy(s->begin(), s->end(), out);
    return SUCCESS;
}
API int32_t vgsGetObjectSecondaryDiscreteStates(int32_t id, int32_t original, float* out)
{
    auto s = states(id, original, true);
    if (!s) return INVALID_OBJECT;
    if (out) std::copy(s->begin(), s->end(), out);
    return SUCCESS;
}
API int32_t vgsSetObjectPushAxis(int32_t id, float x, float y, float z)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    set3(o->push, x, y, z);
    return SUCCESS;
}
API int32_t vgsGetObjectPushAxis(int32_t id, float* x, float* y, float* z)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    get3(o->push, x, y, z);
    return SUCCESS;
}
API int32_t vgsSetDualHandsOnly(int32_t id, int32_t dual)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->dual = dual != 0;
    return SUCCESS;
}
API int32_t vgsIsDualHandsOnly(int32_t id, int32_t original) { Obj* o = findObject(id); return o ? (original ? o->origDual : o->dual) : 0; }
API int32_t vgsSetSimulatedWeight(int32_t id, float w)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->simWeight = w;
    return SUCCESS;
}
API float vgsGetSimulatedWeight(int32_t id, int32_t original) { Obj* o = findObject(id); return o ? (original ? o->origSimWeight : o->simWeight) : 0.0f; }
API int32_t vgsGetObjectZeroPose(int32_t id, int32_t isJointCenter, void* out)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!out) return NULLPTR_ARGUMENT;
    Pose z = toPose(o->zeroWorld);
    if (isJointCenter) z = compose(z, translation(unityVec(o->cur.pivot)));
    fromPose(z, R(out)->m);
    R(out)->id = id;
    return SUCCESS;
}
API int32_t vgsGetObjectZeroLocalPose(int32_t id, void* out)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    if (!out) return NULLPTR_ARGUMENT;
    std::memcpy(R(out)->m, o->zeroLocal, sizeof(o->zeroLocal));
    R(out)->id = id;
    return SUCCESS;
}
API int32_t vgsSetObjectZeroLocalPose(void* t)
{
    if (!t) return NULLPTR_ARGUMENT;
    Obj* o = findObject(R(t)->id);
    if (!o) return INVALID_OBJECT;
    std::memcpy(o->zeroLocal, R(t)->m, sizeof(o->zeroLocal));
    toWorld(*o, o->zeroLocal, o->zeroWorld);
    return SUCCESS;
}

// ---------------------------------------------------------------------------------------------
// I. Recording and replay. Format (text, one line per avatar hand and step):
//   ELLEREL-RECORDING 1
//   frame <step> <avatarID> <side> <grab> <active> <16 floats of the wrist matrix>
// ---------------------------------------------------------------------------------------------
static std::string recordingText()
{
    std::ostringstream s;
    s.precision(9);
    s << "ELLEREL-RECORDING 1\n";
    for (const Frame& f : E.recorded)
    {
        s << "frame " << f.step << " " << f.avatar << " " << f.side << " " << f.grab << " " << f.active;
        for (float v : f.m) s << " " << v;
        s << "\n";
    }
    return s.str();
}
static bool parseRecording(const std::string& text)
{
    std::istringstream s(text);
    std::string word;
    int version = 0;
    if (!(s >> word >> version) || word != "ELLEREL-RECORDING") return false;
    std::vector<Frame> frames;
    while (s >> word)
    {
        Frame f;
        if (word != "frame" || !(s >> f.step >> f.avatar >> f.side >> f.grab >> f.active)) return false;
        for (float& v : f.m)
            if (!(s >> v)) return false;
        frames.push_back(f);
    }
    E.playback = frames;
    return true;
}
static void recordStep()
{
    for (auto& kv : E.avatars)
    {
        Avatar& a = kv.second;
        if (!a.hasSensor || a.byRecorded) continue;
        for (int32_t side : { kLeft, kRight })
        {
            Pose wrist;
            auto h = E.hands.find({ kv.first, side });
            if (!wristPose(a, side, wrist) || h == E.hands.end() || !h->second.input) continue;
            Frame f{ (int32_t)E.step, kv.first, side, h->second.active ? 1 : 0, h->second.grab, {} };
            std::memcpy(f.m, findBone(a, wristOf(a, side))->m, sizeof(f.m));
            E.recorded.push_back(f);
        }
    }
}
// The steps of the first recorded avatar, each a list of its hands' frames.
static std::vector<std::vector<const Frame*>> playbackSteps()
{
    std::vector<std::vector<const Frame*>> steps;
    if (E.playback.empty()) return steps;
    int32_t avatar = E.playback[0].avatar, last = E.playback[0].step - 1;
    for (const Frame& f : E.playback)
    {
        if (f.avatar != avatar) continue;
        if (steps.empty() || f.step != last) steps.emplace_back();
        steps.back().push_back(&f);
        last = f.step;
    }
    return steps;
}
static void replayStep()
{
    auto steps = playbackSteps();
    for (auto& kv : E.avatars)
    {
        Avatar& a = kv.second;
        if (!a.replaying[kLeft] && !a.replaying[kRight]) continue;
        if (a.replayStep >= steps.size())
        {
            a.replaying[kLeft] = a.replaying[kRight] = false;
            E.replaySuccess = true;
            continue;
        }
        for (const Frame* f : steps[a.replayStep++])
        {
            if (f->side != kLeft && f->side != kRight) continue;
            if (!a.replaying[f->side]) continue;
            Bone* b = findBone(a, wristOf(a, f->side));
            Hand* h = findHand(kv.first, f->side);
            if (!b || !h) continue;
            std::memcpy(b->m, f->m, sizeof(f->m));
            h->grab = f->grab;
            h->active = f->active != 0;
            h->input = true;
        }
    }
}
API int32_t vgsSetProcessByRecordedFrame(int32_t avatarID, int32_t byRecorded, int32_t recordingStates)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->byRecorded = byRecorded != 0;
    a->recordingStates = recordingStates != 0;
    return SUCCESS;
}
API int32_t vgsSetRecordingStates(int32_t avatarID, int32_t recordingStates)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->recordingStates = recordingStates != 0;
    return SUCCESS;
}
API int32_t vgsStartRecording() { E.recorded.clear(); E.recording = true; return SUCCESS; }
API int32_t vgsStopRecording() { E.recording = false; return SUCCESS; }
API int32_t vgsSaveRecording(const char* file)
{
    if (!file) return ARGUMENT_ERROR;
    std::ofstream f(file, std::ios::binary);
    if (!f)
    {
        message("Error", "could not write recording file %s", file);
        return ARGUMENT_ERROR;
    }
    f << recordingText();
    return SUCCESS;
}
API int32_t vgsGetRecordingSize(int32_t* size)
{
    if (!size) return NULLPTR_ARGUMENT;
    *size = E.recorded.empty() ? 0 : (int32_t)recordingText().size();
    return SUCCESS;
}
API int32_t vgsCollectRecording(uint8_t* data, int32_t size)
{
    if (!data || size < 0) return NULLPTR_ARGUMENT;
    std::string text = recordingText();
    std::memcpy(data, text.data(), std::min((size_t)size, text.size()));
    return SUCCESS;
}
API int32_t vgsLoadRecordingFile(const char* file)
{
    if (!file) return ARGUMENT_ERROR;
    std::ifstream f(file, std::ios::binary);
    std::stringstream text;
    text << f.rdbuf();
    if (!f || !parseRecording(text.str()))
    {
        message("Error", "could not read recording file %s", file);
        return NO_SENSOR_DB;
    }
    return SUCCESS;
}
API int32_t vgsLoadRecording(const uint8_t* data, int32_t size)
{
    if (!data || size <= 0) return ARGUMENT_ERROR;
    if (!parseRecording(std::string((const char*)data, (size_t)size)))
    {
        message("Error", "recording buffer of %d bytes is not a recording", size);
        return NO_SENSOR_DB;
    }
    return SUCCESS;
}
static int32_t startReplay(int32_t avatarID, int32_t side)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (E.playback.empty()) return NO_SENSOR_DB;
    a->replayStep = 0;
    for (int32_t s : { kLeft, kRight }) a->replaying[s] = (side == 0 || side == s) && wristOf(*a, s) != -1;
    E.replaySuccess = false;
    return SUCCESS;
}
API int32_t vgsStartReplay(int32_t avatarID, void* objectPose) { (void)objectPose; return startReplay(avatarID, 0); }
API int32_t vgsStartReplayOnObject(int32_t avatarID, int32_t side, int32_t objectID, int32_t interactionID)
{
    (void)interactionID;
    if (!findObject(objectID)) return INVALID_OBJECT;
    return startReplay(avatarID, side);
}
API int32_t vgsResumeReplay(int32_t avatarID)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    if (a->replayStep >= playbackSteps().size()) return NO_SENSOR_DB;
    for (int32_t s : { kLeft, kRight }) a->replaying[s] = wristOf(*a, s) != -1;
    return SUCCESS;
}
API int32_t vgsStopReplay(int32_t avatarID)
{
    Avatar* a = findAvatar(avatarID);
    if (!a) return UNKNOWN_AVATAR;
    a->replaying[kLeft] = a->replaying[kRight] = false;
    return SUCCESS;
}
API int32_t vgsIsSensorReplayingOnHand(int32_t avatarID, int32_t side)
{
    Avatar* a = findAvatar(avatarID);
    return (a && (side == kLeft || side == kRight) && a->replaying[side]) ? 1 : 0;
}
API int32_t vgsIsSensorReplaySuccess() { return E.replaySuccess ? 1 : 0; }
API int32_t vgsGetReplayStartWristPose(int32_t avatarID, void* objectPose, void* left, void* right)
{
    (void)objectPose;
    if (!findAvatar(avatarID)) return UNKNOWN_AVATAR;
    auto steps = playbackSteps();
    if (steps.empty()) return NO_SENSOR_DB;
    for (int32_t side : { kLeft, kRight })
    {
        void* out = side == kLeft ? left : right;
        if (!out) continue;
        identity(R(out)->m);
        for (const Frame* f : steps[0])
            if (f->side == side) std::memcpy(R(out)->m, f->m, sizeof(f->m));
    }
    return SUCCESS;
}

// ---------------------------------------------------------------------------------------------
// J. Grasp DB. Format (text):
//   ELLEREL-GRASPDB 1
//   grasp <object hash> <side> <id> <label> <primary 0|1> <16 floats: wrist pose in object frame>
// ---------------------------------------------------------------------------------------------
static bool parseGraspDB(const std::string& text, bool overwrite)
{
    std::istringstream s(text);
    std::string word;
    int version = 0;
    if (!(s >> word >> version) || word != "ELLEREL-GRASPDB") return false;
    std::vector<Grasp> read;
    while (s >> word)
    {
        Grasp g;
        int primary = 0;
        if (word != "grasp" || !(s >> g.hash >> g.side >> g.id >> g.label >> primary)) return false;
        g.primary = primary != 0;
        for (float& v : g.rel)
            if (!(s >> v)) return false;
        read.push_back(g);
    }
    if (overwrite) E.grasps.clear();
    for (const Grasp& g : read)
    {
        E.grasps.push_back(g);
        E.nextGraspId = std::max(E.nextGraspId, g.id + 1);
    }
    return true;
}
API int32_t vgsInjectGraspDBFromBuffer(const uint8_t* buffer, uint32_t length, int32_t overwrite)
{
    if (!buffer || length == 0) return ARGUMENT_ERROR;
    // Only a DB in this stand-in's format is read; other bytes are refused and the grasps stay.
    if (!parseGraspDB(std::string((const char*)buffer, length), overwrite != 0)) return ARGUMENT_ERROR;
    return SUCCESS;
}
static int32_t writeGrasps(const char* file)
{
    if (!file) return ARGUMENT_ERROR;
    std::ofstream f(file, std::ios::binary);
    if (!f)
    {
        message("Error", "could not write grasp file %s", file);
        return SAVE_GRASP_DB_FAILED;
    }
    f.precision(9);
    f << "ELLEREL-GRASPDB 1\n";
    for (const Grasp& g : E.grasps)
    {
        f << "grasp " << g.hash << " " << g.side << " " << g.id << " " << g.label << " " << (g.primary ? 1 : 0);
        for (float v : g.rel) f << " " << v;
        f << "\n";
    }
    return SUCCESS;
}
API int32_t vgsSaveGraspDB(const char* file) { return writeGrasps(file); }
static int countGrasps(uint32_t hash, int32_t side, bool primaryOnly)
{
    int n = 0;
    for (const Grasp& g : E.grasps)
        if (g.hash == hash && (side == 0 || g.side == side) && g.label != kLabelDisabled && (!primaryOnly || g.primary)) ++n;
    return n;
}
API int32_t vgsHasGrasps(uint32_t hash) { return countGrasps(hash, 0, false); }
API int32_t vgsHasPrimaryGrasps(uint32_t hash) { return countGrasps(hash, 0, true); }
API int32_t vgsHasShapes(uint32_t hash)
{
    for (const Grasp& g : E.grasps)
        if (g.hash == hash) return 1;
    return 0;
}
API int32_t vgsHasGraspsOnHand(int32_t objectID, int32_t avatarID, int32_t side)
{
    Obj* o = findObject(objectID);
    return (o && findAvatar(avatarID)) ? countGrasps(o->hash, side, false) : 0;
}
API int32_t vgsHasPrimaryGraspsOnHand(int32_t objectID, int32_t avatarID, int32_t side)
{
    Obj* o = findObject(objectID);
    return (o && findAvatar(avatarID)) ? countGrasps(o->hash, side, true) : 0;
}
static int32_t labelOf(const Grasp& g) { return g.label == kLabelDisabled ? kLabelDisabled : g.primary ? kLabelPrimary : g.label; }
// Answers a grasp: the hand pose on the object, and with MOVE_HAND_DIRECTLY (any mode but 0) the
// avatar's wrist is put there.
static int32_t answerGrasp(void* objectPose, int32_t avatarID, int32_t side, const Grasp& g, void* handPose,
                           int32_t* label, int32_t mode)
{
    Pose hand = compose(toPose(R(objectPose)->m), toPose(g.rel));
    if (handPose) fromPose(hand, R(handPose)->m);
    if (label) *label = labelOf(g);
    Avatar* a = findAvatar(avatarID);
    if (mode != 0 && a)
        if (Bone* b = findBone(*a, wristOf(*a, side))) fromPose(hand, b->m);
    return SUCCESS;
}
API int32_t vgsGetGraspByIndex(void* objectPose, int32_t avatarID, int32_t side, int32_t idx, void* handPose,
                               int32_t* graspId, int32_t* graspType, int32_t* label, int32_t mode)
{
    (void)graspType; // grasp types are not kept; the caller's preset stays
    if (!objectPose) return NULLPTR_ARGUMENT;
    if (!findAvatar(avatarID)) return UNKNOWN_AVATAR;
    int32_t i = 0;
    for (const Grasp& g : E.grasps)
        if (g.hash == R(objectPose)->hash && g.side == side && i++ == idx)
        {
            if (graspId) *graspId = g.id;
            return answerGrasp(objectPose, avatarID, side, g, handPose, label, mode);
        }
    return INVALID_TARGET;
}
API int32_t vgsGetGraspById(void* objectPose, int32_t avatarID, int32_t side, int32_t id, void* handPose,
                            int32_t* graspType, int32_t* label, int32_t mode)
{
    (void)graspType;
    if (!objectPose) return NULLPTR_ARGUMENT;
    if (!findAvatar(avatarID)) return UNKNOWN_AVATAR;
    for (const Grasp& g : E.grasps)
        if (g.id == id && g.hash == R(objectPose)->hash && g.side == side)
            return answerGrasp(objectPose, avatarID, side, g, handPose, label, mode);
    return INVALID_TARGET;
}
// The DB grasp of the object and side whose wrist lies nearest to a point (world).
static int32_t nearestGrasp(void* objectPose, int32_t avatarID, int32_t side, V3 point, void* handPose, int32_t mode)
{
    if (!objectPose) return NULLPTR_ARGUMENT;
    if (!findAvatar(avatarID)) return UNKNOWN_AVATAR;
    Pose obj = toPose(R(objectPose)->m);
    const Grasp* best = nullptr;
    float bestD = 0;
    for (const Grasp& g : E.grasps)
    {
        if (g.hash != R(objectPose)->hash || g.side != side || g.label == kLabelDisabled) continue;
        V3 d = sub(pos(compose(obj, toPose(g.rel))), point);
        if (!best || dot(d, d) < bestD) { best = &g; bestD = dot(d, d); }
    }
    if (!best) return INVALID_TARGET;
    return answerGrasp(objectPose, avatarID, side, *best, handPose, nullptr, mode);
}
// The object a hand works on: the held one, else the selected one.
static Obj* handObject(Hand* h) { return h ? findObject(h->held != -1 ? h->held : h->selected) : nullptr; }
static int32_t storeGrasp(int32_t avatarID, int32_t side, Obj* o, bool primary)
{
    Avatar* a = findAvatar(avatarID);
    Hand* h = findHand(avatarID, side);
    if (!a) return UNKNOWN_AVATAR;
    if (!h) return INVALID_LIMB;
    if (!o) return INVALID_TARGET;
    Grasp g{ o->hash, side, E.nextGraspId++, kLabelSucceeded, primary, {} };
    Pose wrist;
    if (h->held == o->id) std::memcpy(g.rel, h->rel, sizeof(g.rel));
    else if (wristPose(*a, side, wrist)) fromPose(compose(inverse(toPose(o->world)), wrist), g.rel);
    else return INVALID_LIMB;
    E.grasps.push_back(g);
    h->currentGrasp = g.id;
    return SUCCESS;
}
API int32_t vgsStoreGraspData(int32_t avatarID, int32_t side, int32_t objectID, int32_t isPrimary)
{
    return storeGrasp(avatarID, side, findObject(objectID), isPrimary != 0);
}
API int32_t vgsStoreCurrentGraspData(int32_t avatarID, int32_t side, int32_t isPrimary)
{
    return storeGrasp(avatarID, side, handObject(findHand(avatarID, side)), isPrimary != 0);
}
// Applies fn to the grasps of an object and hand side: one grasp by id (-1: the hand's current
// grasp), or all of them (all = true).
template <class Fn>
static int32_t editGrasps(int32_t avatarID, int32_t side, Obj* o, int32_t graspId, bool all, Fn fn)
{
    Hand* h = findHand(avatarID, side);
    if (!h) return findAvatar(avatarID) ? INVALID_LIMB : UNKNOWN_AVATAR;
    if (!o) return INVALID_TARGET;
    if (!all && graspId == -1) graspId = h->currentGrasp;
    int n = 0;
    for (size_t i = E.grasps.size(); i-- > 0;)
    {
        Grasp& g = E.grasps[i];
        if (g.hash != o->hash || g.side != side || (!all && g.id != graspId)) continue;
        if (fn(g)) E.grasps.erase(E.grasps.begin() + i);
        ++n;
    }
    return n ? SUCCESS : INVALID_TARGET;
}
static bool eraseGrasp(Grasp&) { return true; }
API int32_t vgsDeleteGrasp(int32_t avatarID, int32_t side, int32_t objectID, int32_t graspId)
{
    return editGrasps(avatarID, side, findObject(objectID), graspId, false, eraseGrasp);
}
API int32_t vgsDeleteCurrentGrasp(int32_t avatarID, int32_t side, int32_t graspId)
{
    return editGrasps(avatarID, side, handObject(findHand(avatarID, side)), graspId, false, eraseGrasp);
}
API int32_t vgsDeleteHandGrasp(int32_t avatarID, int32_t side, int32_t objectID)
{
    return editGrasps(avatarID, side, findObject(objectID), -1, true, eraseGrasp);
}
API int32_t vgsDeleteCurrentHandGrasp(int32_t avatarID, int32_t side)
{
    return editGrasps(avatarID, side, handObject(findHand(avatarID, side)), -1, true, eraseGrasp);
}
static int32_t labelGrasp(int32_t avatarID, int32_t side, int32_t label, Obj* o, int32_t graspId)
{
    if (label != kLabelPrimary && label != kLabelDisabled && label != kLabelSucceeded) return ARGUMENT_ERROR;
    return editGrasps(avatarID, side, o, graspId, false, [label](Grasp& g) {
        if (label == kLabelPrimary) g.primary = true;
        else g.label = label;
        return false;
    });
}
API int32_t vgsLabelGrasp(int32_t avatarID, int32_t side, int32_t label, int32_t objectID, int32_t graspId, float rank)
{
    (void)rank;
    return labelGrasp(avatarID, side, label, findObject(objectID), graspId);
}
API int32_t vgsLabelCurrentGrasp(int32_t avatarID, int32_t side, int32_t label, int32_t graspId, float rank)
{
    (void)rank;
    return labelGrasp(avatarID, side, label, handObject(findHand(avatarID, side)), graspId);
}
API int32_t vgsClearLabels(int32_t avatarID, int32_t side, int32_t label)
{
    // Clears the label from every grasp of that hand side.
    if (!findAvatar(avatarID)) return UNKNOWN_AVATAR;
    if (label != kLabelPrimary && label != kLabelDisabled) return ARGUMENT_ERROR;
    for (Grasp& g : E.grasps)
    {
        if (g.side != side) continue;
        if (label == kLabelPrimary) g.primary = false;
        else if (g.label == kLabelDisabled) g.label = kLabelSucceeded;
    }
    return SUCCESS;
}
API int32_t vgsTogglePrimaryGraspOnObject(int32_t avatarID, int32_t side, int32_t objectID)
{
    Hand* h = findHand(avatarID, side);
    Obj* o = findObject(objectID);
    if (!h) return findAvatar(avatarID) ? INVALID_LIMB : UNKNOWN_AVATAR;
    if (!o) return INVALID_OBJECT;
    return editGrasps(avatarID, side, o, -1, false, [](Grasp& g) { g.primary = !g.primary; return false; });
}

// ---------------------------------------------------------------------------------------------
// K. Settings
// ---------------------------------------------------------------------------------------------
API int32_t vgsSetInteractionType(int32_t type)
{
    E.interactionType = type;
    for (auto& kv : E.objects) kv.second.interaction = type;
    return SUCCESS;
}
API int32_t vgsSetSynthesisMethod(int32_t method)
{
    E.synthesisMethod = method;
    for (auto& kv : E.objects) kv.second.synthesis = method;
    return SUCCESS;
}
API int32_t vgsSetInteractionTypeForObject(int32_t id, int32_t type)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->interaction = type;
    return SUCCESS;
}
API int32_t vgsSetSynthesisMethodForObject(int32_t id, int32_t method)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->synthesis = method;
    return SUCCESS;
}
API int32_t vgsGetInteractionTypeForObject(int32_t id) { Obj* o = findObject(id); return o ? o->interaction : E.interactionType; }
// A negative throw velocity scale is changed to zero.
API int32_t vgsSetThrowVelocityScale(float s)
{
    s = std::max(s, 0.0f);
    E.throwVel = s;
    for (auto& kv : E.objects) kv.second.throwVel = s;
    return SUCCESS;
}
API int32_t vgsSetThrowAngularVelocityScale(float s)
{
    s = std::max(s, 0.0f);
    E.throwAng = s;
    for (auto& kv : E.objects) kv.second.throwAng = s;
    return SUCCESS;
}
API int32_t vgsSetThrowVelocityScaleForObject(int32_t id, float s)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->throwVel = std::max(s, 0.0f);
    return SUCCESS;
}
API int32_t vgsSetThrowAngularVelocityScaleForObject(int32_t id, float s)
{
    Obj* o = findObject(id);
    if (!o) return INVALID_OBJECT;
    o->throwAng = std::max(s, 0.0f);
    return SUCCESS;
}
API float vgsGetThrowVelocityScaleForObject(int32_t id) { Obj* o = findObject(id); return o ? o->throwVel : E.throwVel; }
API float vgsGetThrowAngularVelocityScaleForObject(int32_t id) { Obj* o = findObject(id); return o ? o->throwAng : E.throwAng; }
API int32_t vgsSetStaticGraspSelectionMethod(int32_t m) { E.graspSelectionMethod = m; return SUCCESS; }
API int32_t vgsSetStaticGraspRotationThreshold(float v)
{
    if (v < 0 || v > 1) return ARGUMENT_ERROR;
    E.rotThreshold = v;
    return SUCCESS;
}
API int32_t vgsSetStaticGraspPositionThreshold(float v)
{
    if (v < 0) return ARGUMENT_ERROR;
    E.posThreshold = v;
    return SUCCESS;
}
API int32_t vgsSetStaticGraspPositionRotationWeights(float p, float r) { E.posWeight = p; E.rotWeight = r; return SUCCESS; }
API int32_t vgsSetPushAngleThresh(float rad) { E.pushAngle = rad; return SUCCESS; }
API int32_t vgsSetInterpolationDurationInMode(int32_t mode, float d) { E.interpolation[mode] = d; return SUCCESS; }
API int32_t vgsSetGraspDelay(float d) { E.graspDelay = d; return SUCCESS; }
API int32_t vgsSetReleaseDelay(float d) { E.releaseDelay = d; return SUCCESS; }
API int32_t vgsSetTranslateSpeedThreshold(float s) { E.translateSpeed = s; return SUCCESS; }
API int32_t vgsSetFormingPushGesture(int32_t on) { E.formingPushGesture = on != 0; return SUCCESS; }

// ---------------------------------------------------------------------------------------------
// The step: replay input, grab velocity and the grasp rule per hand, modes, recording
// ---------------------------------------------------------------------------------------------
API int32_t vgsUpdateMotionControllers()
{
    ++E.step;
    replayStep();
    for (auto& kv : E.hands) updateHand(kv.first.first, kv.first.second, kv.second);
    updateModes();
    if (E.recording) recordStep();
    return SUCCESS;
}
