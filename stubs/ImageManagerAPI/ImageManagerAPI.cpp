// Stand-in for the image manager library ImageManagerAPI.dll, the native API of a Windows imaging
// service that these machines lack. Built as libImageManagerAPI.so, which Mono loads for
// "ImageManagerAPI.dll". It keeps applications, image sets, their images and mounts in one plain
// file in the folder named by IMAGEMANAGER_DATA (default /var/lib/ImageManagerAPI); increments and
// restores run as listed, cancellable operations of IMAGEMANAGER_OP_SECONDS seconds (default 1)
// that copy no data. Only the functions that the CDP service calls are exported, with the
// parameters of src/NativeMethods.cs and the status codes of src/SbsApiStatus.cs.
#include <algorithm>
#include <chrono>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <fstream>
#include <map>
#include <mutex>
#include <sstream>
#include <string>
#include <thread>
#include <vector>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/time.h>
#include <unistd.h>

#define API extern "C" __attribute__((visibility("default")))

namespace {

const uint32_t SUCCESS = 0x00770000;
const uint32_t DUPLICATED_NAME = 0xC0770002;
const uint32_t BUFFER_TOO_SMALL = 0xC0770003;
const uint32_t INVALID_PARAMETER = 0xC0770004;
const uint32_t DOES_NOT_EXIST = 0xC0770007;
const uint32_t OBJECTS_NOT_MOUNTED = 0xC077000F;
const uint32_t ALREADY_REGISTERED = 0xC0770010;
const uint32_t SET_DISABLED = 0xC0770012;
const uint32_t OPERATION_CANCELED = 0x80770016;
const uint32_t FAILURE = 0xC077FFFF;

// ImageSetCondition and ImageSetEvent codes.
const uint32_t SET_IS_OK = 0x100, SET_IS_REDUCED = 0x300, SET_IS_UNAVAILABLE = 0x500;
const uint32_t EVENT_NORMAL = 0x2000, EVENT_LOST_VOLUME = 0x4000, EVENT_DB_DISMOUNTED = 0x6000;

struct SystemTime { uint16_t year, month, dayOfWeek, day, hour, minute, second, milliseconds; };

#pragma pack(push, 1)
struct OpRecord
{
    uint32_t opId, percentDone, result, cancel, finished, opType, stage, priority;
    char16_t devicePath[256];
    uint64_t totalBytes, completedBytes;
};
#pragma pack(pop)
static_assert(sizeof(OpRecord) == 560, "SbsImageSvc_op is 560 bytes");

struct Image
{
    int number;
    int64_t created, ended; // UTC milliseconds since the epoch
    std::string mount;
};

struct ImageSet
{
    std::string app, name, root;
    std::vector<std::string> drives, blockSizes, poolPaths, poolSizes;
    bool disabled = false;
    std::vector<Image> images;
};

struct Entry { std::string set; int number; };

struct Iteration { std::vector<Entry> entries; size_t position; };

std::mutex g_lock;
bool g_loaded = false;
std::vector<std::string> g_apps;
std::vector<ImageSet> g_sets;
std::map<uintptr_t, std::string> g_handles;
uintptr_t g_lastHandle = 0;
std::map<uintptr_t, Iteration> g_iterations;
uintptr_t g_lastIterator = 0;
std::vector<std::pair<std::string, OpRecord>> g_ops; // (app + '\n' + set, operation)
uint32_t g_lastOpId = 0;

std::string ToUtf8(const char16_t* s)
{
    std::string out;
    if (s == nullptr)
        return out;
    for (; *s; ++s)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            out += (char)c;
        else if (c < 0x800)
            out += {(char)(0xC0 | (c >> 6)), (char)(0x80 | (c & 0x3F))};
        else if (c < 0x10000)
            out += {(char)(0xE0 | (c >> 12)), (char)(0x80 | ((c >> 6) & 0x3F)), (char)(0x80 | (c & 0x3F))};
        else
            out += {(char)(0xF0 | (c >> 18)), (char)(0x80 | ((c >> 12) & 0x3F)), (char)(0x80 | ((c >> 6) & 0x3F)), (char)(0x80 | (c & 0x3F))};
    }
    return out;
}

std::u16string ToUtf16(const std::string& s)
{
    std::u16string out;
    for (size_t i = 0; i < s.size();)
    {
        unsigned char b = s[i];
        int extra = b < 0x80 ? 0 : b < 0xE0 ? 1 : b < 0xF0 ? 2 : 3;
        uint32_t c = extra == 0 ? b : b & (0x3F >> extra);
        for (int k = 1; k <= extra && i + k < s.size(); k++)
            c = (c << 6) | (s[i + k] & 0x3F);
        i += extra + 1;
        if (c >= 0x10000)
        {
            out += (char16_t)(0xD800 + ((c - 0x10000) >> 10));
            out += (char16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        }
        else
            out += (char16_t)c;
    }
    return out;
}

// The service passes Windows-style paths; the stand-in works on this machine's.
std::string ToPath(const std::string& s)
{
    std::string path = s;
    std::replace(path.begin(), path.end(), '\\', '/');
    return path;
}

std::vector<std::string> Split(const std::string& s, char separator)
{
    std::vector<std::string> parts;
    std::string part;
    std::istringstream in(s);
    while (std::getline(in, part, separator))
        parts.push_back(part);
    return parts;
}

std::string Join(const std::vector<std::string>& parts, char separator)
{
    std::string s;
    for (size_t i = 0; i < parts.size(); i++)
        s += (i ? std::string(1, separator) : std::string()) + parts[i];
    return s;
}

// Copies text and its terminating NUL into a caller's buffer whose size is in characters.
uint32_t CopyOut(const std::string& text, char16_t* buffer, int32_t* size)
{
    std::u16string wide = ToUtf16(text);
    if (buffer == nullptr || size == nullptr || *size < (int32_t)wide.size() + 1)
    {
        if (size != nullptr)
            *size = (int32_t)wide.size() + 1;
        return BUFFER_TOO_SMALL;
    }
    std::copy(wide.begin(), wide.end(), buffer);
    buffer[wide.size()] = 0;
    *size = (int32_t)wide.size() + 1;
    return SUCCESS;
}

int64_t NowMs()
{
    struct timeval tv;
    gettimeofday(&tv, nullptr);
    return (int64_t)tv.tv_sec * 1000 + tv.tv_usec / 1000;
}

SystemTime ToSystemTime(int64_t ms)
{
    time_t seconds = (time_t)(ms / 1000);
    struct tm t;
    gmtime_r(&seconds, &t);
    return SystemTime{(uint16_t)(t.tm_year + 1900), (uint16_t)(t.tm_mon + 1), (uint16_t)t.tm_wday, (uint16_t)t.tm_mday,
                      (uint16_t)t.tm_hour, (uint16_t)t.tm_min, (uint16_t)t.tm_sec, (uint16_t)(ms % 1000)};
}

std::string DataFile()
{
    const char* folder = getenv("IMAGEMANAGER_DATA");
    return std::string(folder && *folder ? folder : "/var/lib/ImageManagerAPI") + "/state.txt";
}

void MakeFolders(const std::string& path)
{
    for (size_t i = 1; i < path.size(); i++)
        if (path[i] == '/')
            mkdir(path.substr(0, i).c_str(), 0755);
}

// One line a record, fields separated by tabs: app, set and image lines.
void Load()
{
    if (g_loaded)
        return;
    g_loaded = true;
    std::ifstream in(DataFile());
    std::string line;
    while (std::getline(in, line))
    {
        std::vector<std::string> f = Split(line, '\t');
        if (f.size() == 2 && f[0] == "app")
            g_apps.push_back(f[1]);
        else if (f.size() == 9 && f[0] == "set")
        {
            ImageSet set;
            set.app = f[1], set.name = f[2], set.root = f[3];
            set.drives = Split(f[4], ','), set.blockSizes = Split(f[5], ',');
            set.poolPaths = Split(f[6], ','), set.poolSizes = Split(f[7], ',');
            set.disabled = f[8] == "1";
            g_sets.push_back(set);
        }
        else if (f.size() >= 4 && f[0] == "image" && !g_sets.empty())
            g_sets.back().images.push_back(Image{atoi(f[1].c_str()), atoll(f[2].c_str()), atoll(f[3].c_str()), f.size() > 4 ? f[4] : ""});
    }
}

void Save()
{
    std::string path = DataFile();
    MakeFolders(path);
    {
        std::ofstream out(path + ".tmp", std::ios::trunc);
        for (const std::string& app : g_apps)
            out << "app\t" << app << "\n";
        for (const ImageSet& s : g_sets)
        {
            out << "set\t" << s.app << "\t" << s.name << "\t" << s.root << "\t" << Join(s.drives, ',') << "\t"
                << Join(s.blockSizes, ',') << "\t" << Join(s.poolPaths, ',') << "\t" << Join(s.poolSizes, ',') << "\t"
                << (s.disabled ? "1" : "0") << "\n";
            for (const Image& i : s.images)
                out << "image\t" << i.number << "\t" << i.created << "\t" << i.ended << "\t" << i.mount << "\n";
        }
    }
    rename((path + ".tmp").c_str(), path.c_str());
}

ImageSet* FindSet(const std::string& app, const char16_t* name)
{
    std::string setName = ToUtf8(name);
    for (ImageSet& s : g_sets)
        if (s.app == app && s.name == setName)
            return &s;
    return nullptr;
}

Image* FindImage(ImageSet* set, int number)
{
    if (set != nullptr)
        for (Image& i : set->images)
            if (i.number == number)
                return &i;
    return nullptr;
}

// Resolves a handle from SbsImageOpenManager to its application; false for an unknown handle.
bool AppOf(void* handle, std::string& app)
{
    Load();
    auto found = g_handles.find((uintptr_t)handle);
    if (found == g_handles.end())
        return false;
    app = found->second;
    return true;
}

// The named set of the handle's application; null for an unknown handle or set.
ImageSet* SetOf(void* handle, const char16_t* name)
{
    std::string app;
    return AppOf(handle, app) ? FindSet(app, name) : nullptr;
}

double OperationSeconds()
{
    const char* value = getenv("IMAGEMANAGER_OP_SECONDS");
    double seconds = value && *value ? atof(value) : 1.0;
    return seconds > 0 ? seconds : 0;
}

// Runs one operation of the given set, listed by SbsImageGetOps until it ends; the lock is held on
// entry and on return. Returns SUCCESS, or OPERATION_CANCELED when SbsImageCancelOp asked for it.
uint32_t RunOperation(std::unique_lock<std::mutex>& lock, const std::string& key, uint32_t opType, const std::string& device)
{
    OpRecord op = {};
    op.opId = ++g_lastOpId;
    op.opType = opType;
    std::u16string path = ToUtf16(device).substr(0, 255);
    std::copy(path.begin(), path.end(), op.devicePath);
    g_ops.push_back(std::make_pair(key, op));
    uint32_t id = op.opId;

    auto find = [id]() {
        return std::find_if(g_ops.begin(), g_ops.end(), [id](const std::pair<std::string, OpRecord>& o) { return o.second.opId == id; });
    };
    int64_t start = NowMs();
    double total = OperationSeconds() * 1000;
    bool canceled = false;
    for (;;)
    {
        auto current = find();
        canceled = current->second.cancel != 0;
        double done = NowMs() - start;
        if (canceled || done >= total)
            break;
        current->second.percentDone = (uint32_t)(done * 100 / total);
        lock.unlock();
        std::this_thread::sleep_for(std::chrono::milliseconds(20));
        lock.lock();
    }
    uint32_t result = canceled ? OPERATION_CANCELED : SUCCESS;
    g_ops.erase(find());
    return result;
}

OpRecord* FindOp(const char16_t* appName, const char16_t* imageSetName, int32_t opId)
{
    std::string key = ToUtf8(appName) + "\n" + ToUtf8(imageSetName);
    for (auto& op : g_ops)
        if (op.first == key && op.second.opId == (uint32_t)opId)
            return &op.second;
    return nullptr;
}

uint64_t FileSystemSize(const std::string& path, bool freeSpace, bool& ok)
{
    struct statvfs fs;
    ok = !path.empty() && statvfs(ToPath(path).c_str(), &fs) == 0;
    if (!ok)
        return 0;
    return (uint64_t)(freeSpace ? fs.f_bavail : fs.f_blocks) * fs.f_frsize;
}

bool Exists(const std::string& path)
{
    struct stat st;
    return stat(ToPath(path).c_str(), &st) == 0;
}

} // namespace

API uint32_t SbsImageRegisterApp(const char16_t* appName)
{
    std::lock_guard<std::mutex> guard(g_lock);
    Load();
    std::string app = ToUtf8(appName);
    if (app.empty())
        return INVALID_PARAMETER;
    if (std::find(g_apps.begin(), g_apps.end(), app) != g_apps.end())
        return ALREADY_REGISTERED;
    g_apps.push_back(app);
    Save();
    return SUCCESS;
}

API uint32_t SbsImageOpenManager(const char16_t* appName, void** appHandle)
{
    std::lock_guard<std::mutex> guard(g_lock);
    Load();
    std::string app = ToUtf8(appName);
    if (appHandle == nullptr || std::find(g_apps.begin(), g_apps.end(), app) == g_apps.end())
        return DOES_NOT_EXIST;
    g_handles[++g_lastHandle] = app;
    *appHandle = (void*)g_lastHandle;
    return SUCCESS;
}

API uint32_t SbsImageCloseManager(void* appHandle)
{
    std::lock_guard<std::mutex> guard(g_lock);
    g_handles.erase((uintptr_t)appHandle);
    return SUCCESS;
}

API uint32_t SbsImageCreateImageSet(void* appHandle, const char16_t* imageSetName, const char16_t* rootPath, const char16_t* driveList,
                                    const char16_t* blockSizeList, const char16_t* poolPathList, const char16_t* poolSizeList)
{
    std::lock_guard<std::mutex> guard(g_lock);
    std::string app;
    if (!AppOf(appHandle, app))
        return INVALID_PARAMETER;
    if (FindSet(app, imageSetName) != nullptr)
        return DUPLICATED_NAME;
    ImageSet set;
    set.app = app, set.name = ToUtf8(imageSetName), set.root = ToUtf8(rootPath);
    set.drives = Split(ToUtf8(driveList), ','), set.blockSizes = Split(ToUtf8(blockSizeList), ',');
    set.poolPaths = Split(ToUtf8(poolPathList), ','), set.poolSizes = Split(ToUtf8(poolSizeList), ',');
    if (set.name.empty() || set.drives.empty() || set.poolPaths.size() != set.drives.size())
        return INVALID_PARAMETER;
    for (const std::string& pool : set.poolPaths)
    {
        MakeFolders(ToPath(pool));
        FILE* file = fopen(ToPath(pool).c_str(), "a");
        if (file == nullptr)
            return FAILURE;
        fclose(file);
    }
    g_sets.push_back(set);
    Save();
    return SUCCESS;
}

API uint32_t SbsImageCreate(void* appHandle, const char16_t* imageSetName, SystemTime startTime, void* callbackFunc)
{
    std::unique_lock<std::mutex> lock(g_lock);
    std::string app;
    if (!AppOf(appHandle, app))
        return INVALID_PARAMETER;
    ImageSet* set = FindSet(app, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    if (set->disabled)
        return SET_DISABLED;
    std::string name = set->name, drive = set->drives.front();
    int64_t created = NowMs();
    uint32_t result = RunOperation(lock, app + "\n" + name, 1, drive);
    set = FindSet(app, ToUtf16(name).c_str());
    if (result == SUCCESS && set == nullptr)
        result = DOES_NOT_EXIST;
    if (result == SUCCESS)
    {
        int number = set->images.empty() ? 0 : set->images.back().number + 1;
        set->images.push_back(Image{number, created, NowMs(), ""});
        Save();
    }
    return result;
}

API uint32_t SbsImageRestore(void* appHandle, const char16_t* imageSetName, int32_t imageNumber, const char16_t* source, const char16_t* target)
{
    std::unique_lock<std::mutex> lock(g_lock);
    std::string app;
    if (!AppOf(appHandle, app))
        return INVALID_PARAMETER;
    ImageSet* set = FindSet(app, imageSetName);
    if (FindImage(set, imageNumber) == nullptr)
        return DOES_NOT_EXIST;
    return RunOperation(lock, app + "\n" + set->name, 0, ToUtf8(target));
}

API uint32_t SbsImageDisableSet(void* appHandle, const char16_t* imageSetName)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    set->disabled = true;
    Save();
    return SUCCESS;
}

API uint32_t SbsImageIsDisabled(void* appHandle, const char16_t* imageSetName, uint32_t* isDisabled)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    *isDisabled = set->disabled ? 1 : 0;
    return SUCCESS;
}

API uint32_t SbsImageIsSetExisted(void* appHandle, const char16_t* imageSetName, uint32_t* isExisted)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    *isExisted = set != nullptr ? 1 : 0;
    return set != nullptr ? SUCCESS : DOES_NOT_EXIST;
}

API uint32_t SbsImageDeleteImageSet(void* appHandle, const char16_t* imageSetName)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    for (const std::string& pool : set->poolPaths)
    {
        std::string path = ToPath(pool);
        unlink(path.c_str());
        rmdir(path.substr(0, path.rfind('/')).c_str());
    }
    g_sets.erase(g_sets.begin() + (set - g_sets.data()));
    Save();
    return SUCCESS;
}

// Walks every image of every set of the application, newest first when direction is true, oldest
// first otherwise; a set with no image appears once, as image -1, after the images.
API uint32_t SbsImageBeginIteration(void* appHandle, int32_t direction, int32_t* imageSetNameSize, char16_t* imageSetName,
                                    int32_t* imageNumber, void** token)
{
    std::lock_guard<std::mutex> guard(g_lock);
    std::string app;
    if (!AppOf(appHandle, app))
        return INVALID_PARAMETER;
    std::vector<std::pair<int64_t, Entry>> images;
    std::vector<Entry> empty;
    for (const ImageSet& s : g_sets)
    {
        if (s.app != app)
            continue;
        for (const Image& i : s.images)
            images.push_back(std::make_pair(i.created, Entry{s.name, i.number}));
        if (s.images.empty())
            empty.push_back(Entry{s.name, -1});
    }
    std::stable_sort(images.begin(), images.end(), [direction](const std::pair<int64_t, Entry>& a, const std::pair<int64_t, Entry>& b) {
        return direction ? a.first > b.first : a.first < b.first;
    });
    std::vector<Entry> entries;
    for (const auto& i : images)
        entries.push_back(i.second);
    entries.insert(entries.end(), empty.begin(), empty.end());
    if (entries.empty())
        return DOES_NOT_EXIST;
    uint32_t result = CopyOut(entries[0].set, imageSetName, imageSetNameSize);
    if (result != SUCCESS)
        return result;
    *imageNumber = entries[0].number;
    g_iterations[++g_lastIterator] = Iteration{entries, 0};
    *token = (void*)g_lastIterator;
    return SUCCESS;
}

API uint32_t SbsImageNextIteration(void* appHandle, int32_t direction, void** token, int32_t* nextImageSetNameSize,
                                   char16_t* nextImageSetName, int32_t* nextImageNumber)
{
    std::lock_guard<std::mutex> guard(g_lock);
    auto found = g_iterations.find((uintptr_t)*token);
    if (found == g_iterations.end())
        return INVALID_PARAMETER;
    Iteration& iteration = found->second;
    if (iteration.position + 1 >= iteration.entries.size())
        return DOES_NOT_EXIST;
    const Entry& entry = iteration.entries[iteration.position + 1];
    uint32_t result = CopyOut(entry.set, nextImageSetName, nextImageSetNameSize);
    if (result != SUCCESS)
        return result;
    iteration.position++;
    *nextImageNumber = entry.number;
    return SUCCESS;
}

API uint32_t SbsImageEndIteration(void* appHandle, void** token)
{
    std::lock_guard<std::mutex> guard(g_lock);
    g_iterations.erase((uintptr_t)*token);
    *token = nullptr;
    return SUCCESS;
}

API uint32_t SbsImageGetEnabledDrives(void* appHandle, const char16_t* imageSetName, int32_t* driveLettersSize, char16_t* driveLetters)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    return CopyOut(Join(set->drives, ' '), driveLetters, driveLettersSize);
}

API uint32_t SbsImageGetDriveInfo(void* appHandle, const char16_t* imageSetName, int32_t imageNumber, const char16_t* driveName,
                                  int32_t* driveNameSize, char16_t* driveNames, int32_t* mountPathsSize, char16_t* mountPaths,
                                  SystemTime* time, SystemTime* endtime)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    Image* image = FindImage(set, imageNumber);
    if (image == nullptr)
        return DOES_NOT_EXIST;
    uint32_t result = CopyOut(Join(set->drives, ' '), driveNames, driveNameSize);
    uint32_t mountResult = CopyOut(image->mount, mountPaths, mountPathsSize);
    *time = ToSystemTime(image->created);
    *endtime = ToSystemTime(image->ended);
    return result != SUCCESS ? result : mountResult;
}

API uint32_t SbsImageGetSizeOfDeviceInSet(void* appHandle, const char16_t* imageSetName, const char16_t* devPath, uint64_t* devSize)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    bool ok;
    *devSize = FileSystemSize(ToUtf8(devPath), false, ok);
    return ok ? SUCCESS : DOES_NOT_EXIST;
}

API uint32_t SbsImageGetPoolFreeSpace(void* appHandle, const char16_t* imageSetName, const char16_t* devPath, uint64_t* poolFreeSpaceBytes)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    auto drive = std::find(set->drives.begin(), set->drives.end(), ToUtf8(devPath));
    if (drive == set->drives.end())
        return DOES_NOT_EXIST;
    std::string pool = ToPath(set->poolPaths[drive - set->drives.begin()]);
    bool ok;
    *poolFreeSpaceBytes = FileSystemSize(pool.substr(0, pool.rfind('/') + 1), true, ok);
    return ok ? SUCCESS : DOES_NOT_EXIST;
}

API uint32_t SbsImageGetDriveSize(const char16_t* driveStr, uint64_t* driveSize)
{
    bool ok;
    *driveSize = FileSystemSize(ToUtf8(driveStr), false, ok);
    return ok ? SUCCESS : DOES_NOT_EXIST;
}

API uint32_t SbsImageCheckSetCondition(void* appHandle, const char16_t* imageSetName, uint32_t* condition, uint32_t* cause)
{
    std::lock_guard<std::mutex> guard(g_lock);
    ImageSet* set = SetOf(appHandle, imageSetName);
    if (set == nullptr)
        return DOES_NOT_EXIST;
    *condition = SET_IS_OK, *cause = EVENT_NORMAL;
    for (const std::string& drive : set->drives)
        if (!Exists(drive))
            *condition = SET_IS_REDUCED, *cause = EVENT_LOST_VOLUME;
    for (const std::string& pool : set->poolPaths)
        if (!Exists(pool))
            *condition = SET_IS_UNAVAILABLE, *cause = EVENT_DB_DISMOUNTED;
    return SUCCESS;
}

API uint32_t SbsImageMountObject(void* appHandle, const char16_t* imageSetName, int32_t imageNumber, const char16_t* source, const char16_t* target)
{
    std::lock_guard<std::mutex> guard(g_lock);
    Image* image = FindImage(SetOf(appHandle, imageSetName), imageNumber);
    if (image == nullptr)
        return DOES_NOT_EXIST;
    image->mount = ToUtf8(target);
    Save();
    return SUCCESS;
}

API uint32_t SbsImageUnmount(void* appHandle, const char16_t* imageSetName, int32_t imageNumber)
{
    std::lock_guard<std::mutex> guard(g_lock);
    Image* image = FindImage(SetOf(appHandle, imageSetName), imageNumber);
    if (image == nullptr)
        return DOES_NOT_EXIST;
    if (image->mount.empty())
        return OBJECTS_NOT_MOUNTED;
    image->mount.clear();
    Save();
    return SUCCESS;
}

API uint32_t SbsImageGetOps(const char16_t* appName, const char16_t* imageSetName, void* opsInProgress, int32_t* opsBufSizeInBytes)
{
    std::lock_guard<std::mutex> guard(g_lock);
    std::string key = ToUtf8(appName) + "\n" + ToUtf8(imageSetName);
    int32_t written = 0;
    for (const auto& op : g_ops)
    {
        if (op.first != key)
            continue;
        if (written + (int32_t)sizeof(OpRecord) > *opsBufSizeInBytes)
            break;
        memcpy((char*)opsInProgress + written, &op.second, sizeof(OpRecord));
        written += sizeof(OpRecord);
    }
    *opsBufSizeInBytes = written;
    return SUCCESS;
}

API uint32_t SbsImageCancelOp(const char16_t* appName, const char16_t* imageSetName, int32_t opId)
{
    std::lock_guard<std::mutex> guard(g_lock);
    OpRecord* op = FindOp(appName, imageSetName, opId);
    if (op == nullptr)
        return DOES_NOT_EXIST;
    op->cancel = 1;
    return SUCCESS;
}

API uint32_t SbsImagePrioritizeOp(const char16_t* appName, const char16_t* imageSetName, int32_t opId, uint32_t priority)
{
    std::lock_guard<std::mutex> guard(g_lock);
    OpRecord* op = FindOp(appName, imageSetName, opId);
    if (op == nullptr)
        return DOES_NOT_EXIST;
    op->priority = priority;
    return SUCCESS;
}
