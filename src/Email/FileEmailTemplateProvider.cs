/*
 * Serves email templates read from "{id}.json" files in one directory, with parsed templates kept
 * in an in-memory dictionary. GetTemplateAsync answers from the cache when it can; otherwise it
 * loads the file, retrying brief IO failures, and stores the result. When hot reload is on, a
 * FileSystemWatcher evicts entries as files change. Each eviction increments _cacheVersion, and a
 * load that started before the eviction is then not stored. The cache and the version share
 * _cacheLock, because watcher events and callers can run on different threads. The debounce state
 * is kept separately under _debounceLock and only controls whether an event is logged.
 */
using System.Text.Json;
using SyleZo.Core.Common;
using SyleZo.Core.Exceptions;
using SyleZo.Core.Logging;

namespace SyleZo.Core.Email;

/// <summary>
/// 文件邮件模板提供器选项
/// </summary>
public class FileEmailTemplateProviderOptions
{
    /// <summary>
    /// 模板目录路径
    /// </summary>
    public string TemplateDirectory { get; set; } = string.Empty;

    /// <summary>
    /// 是否启用热更新
    /// </summary>
    public bool EnableHotReload { get; set; }

    /// <summary>
    /// 防抖间隔（毫秒），用于合并短时间内的多次文件变更事件
    /// </summary>
    /// <remarks>
    /// 某些编辑器会触发多次保存事件，设置防抖间隔可以避免重复处理。
    /// 建议值：100-500ms，默认 100ms。
    /// </remarks>
    public int DebounceIntervalMs { get; set; } = 100;

    /// <summary>
    /// 模板加载失败时是否抛出异常
    /// </summary>
    public bool ThrowOnLoadError { get; set; }
}

/// <summary>
/// 文件邮件模板提供器，从指定目录加载 JSON 格式的模板文件
/// </summary>
/// <remarks>
/// 模板文件命名规则：{templateId}.json
/// 例如：monthly-report.json 对应模板 ID "monthly-report"
/// 
/// 热更新支持：
/// - 启用后会监听模板目录的文件变更
/// - 文件变更时会自动清除缓存，下次请求时重新加载
/// - 支持防抖机制，避免编辑器多次保存事件导致重复处理
/// </remarks>
public class FileEmailTemplateProvider : IEmailTemplateProvider, IDisposable
{
    private readonly string _templateDirectory;
    private readonly FileEmailTemplateProviderOptions _options;
    /// <summary>
    /// Keys are template IDs taken from file names or passed in by callers, compared with the
    /// default case-sensitive string comparer.
    /// </summary>
    private readonly Dictionary<string, EmailTemplate> _cache = [];
    private readonly object _cacheLock = new();
    /// <summary>
    /// Counts evictions by watcher events, under _cacheLock, so a load that overlaps one is not cached.
    /// </summary>
    private long _cacheVersion;
    /// <summary>
    /// Stays null when hot reload is off or the directory does not exist at construction. A
    /// directory created later is not watched.
    /// </summary>
    private readonly FileSystemWatcher? _watcher;
    private bool _disposed;

    // 防抖相关
    private DateTime _lastEventTime = DateTime.MinValue;
    /// <summary>
    /// Only the most recent event is remembered. Events for templates A, then B, then A again
    /// within one interval are all processed, because each differs from the one before it.
    /// </summary>
    private string? _lastEventTemplateId;
    private readonly object _debounceLock = new();

    /// <summary>
    /// 初始化文件邮件模板提供器
    /// </summary>
    /// <param name="templateDirectory">模板目录路径</param>
    /// <param name="enableHotReload">是否启用热更新（文件变更时自动刷新缓存）</param>
    public FileEmailTemplateProvider(string templateDirectory, bool enableHotReload = false)
        : this(new FileEmailTemplateProviderOptions
        {
            TemplateDirectory = templateDirectory,
            EnableHotReload = enableHotReload
        })
    {
    }

    /// <summary>
    /// 初始化文件邮件模板提供器
    /// </summary>
    /// <param name="options">配置选项</param>
    public FileEmailTemplateProvider(FileEmailTemplateProviderOptions options)
    {
        _options = options;
        // The watcher, the file path and the existence checks all use this directory.
        _templateDirectory = Ensure.NotNull(options.TemplateDirectory, nameof(options.TemplateDirectory));

        // 启用热更新
        if (_options.EnableHotReload && Directory.Exists(_templateDirectory))
        {
            // The watcher sees only "*.json" files directly in the directory. Subfolders are not
            // included, matching how GetTemplateFilePath builds paths.
            _watcher = new FileSystemWatcher(_templateDirectory, "*.json")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                IncludeSubdirectories = false,
                EnableRaisingEvents = true
            };
            // Created goes to the same handler as Changed: in both cases the cached entry for that
            // ID is evicted and the next request reloads it.
            _watcher.Changed += OnFileChanged;
            _watcher.Created += OnFileChanged;
            _watcher.Deleted += OnFileDeleted;
            _watcher.Renamed += OnFileRenamed;

            Log.Debug("[Email] 模板热更新已启用: Directory={Directory}, DebounceInterval={DebounceInterval}ms",
                _templateDirectory, _options.DebounceIntervalMs);
        }
    }

    /// <summary>
    /// 检查是否需要处理此事件（防抖逻辑）
    /// </summary>
    /// <param name="templateId">模板 ID</param>
    /// <returns>是否需要处理</returns>
    private bool ShouldProcessEvent(string templateId)
    {
        // An interval of 0 or less turns debouncing off, so every event is processed.
        if (_options.DebounceIntervalMs <= 0)
        {
            return true;
        }

        // Events for the same template within the interval are not logged again. Given a 100 ms
        // interval, a second Changed event 40 ms after the first is skipped. The handlers evict the
        // cache entry before this check, so a skipped event still drops what was cached in between.
        lock (_debounceLock)
        {
            DateTime now = DateTime.UtcNow;
            // The first event compares against DateTime.MinValue, so its elapsed time is huge and
            // it is always processed.
            double elapsed = (now - _lastEventTime).TotalMilliseconds;

            // 如果是同一个模板且间隔小于防抖时间，跳过
            if (_lastEventTemplateId == templateId && elapsed < _options.DebounceIntervalMs)
            {
                return false;
            }

            // Only processed events move the window forward. A burst of closely spaced events is
            // measured from its first processed event, not from the latest skipped one.
            _lastEventTime = now;
            _lastEventTemplateId = templateId;
            return true;
        }
    }

    /// <summary>
    /// 文件变更事件处理
    /// </summary>
    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        try
        {
            string templateId = Path.GetFileNameWithoutExtension(e.FullPath);

            // The entry is evicted before the debounce check, so the cache stays correct even for
            // events that are not logged.
            lock (_cacheLock)
            {
                _ = _cache.Remove(templateId);
                // Incrementing the version makes any GetTemplateAsync load already in flight
                // discard its result instead of caching content that may now be stale.
                _cacheVersion++;
            }

            // 防抖检查
            if (!ShouldProcessEvent(templateId))
            {
                return;
            }

            Log.Debug("[Email] 检测到模板文件变更: TemplateId={TemplateId}, ChangeType={ChangeType}",
                templateId, e.ChangeType);
        }
        catch (Exception ex)
        {
            Log.Error("[Email] 处理模板文件变更失败: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// 文件删除事件处理
    /// </summary>
    private void OnFileDeleted(object sender, FileSystemEventArgs e)
    {
        try
        {
            string templateId = Path.GetFileNameWithoutExtension(e.FullPath);

            lock (_cacheLock)
            {
                _ = _cache.Remove(templateId);
                _cacheVersion++;
            }

            if (!ShouldProcessEvent(templateId))
            {
                return;
            }

            // This log line is reached only for deletions that pass the debounce check.
            Log.Debug("[Email] 检测到模板文件删除: TemplateId={TemplateId}", templateId);
        }
        catch (Exception ex)
        {
            Log.Error("[Email] 处理模板文件删除失败: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// 文件重命名事件处理
    /// </summary>
    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        try
        {
            // Both the old and the new name are evicted. An editor that saves through a temporary
            // file and renames it onto "report.json" therefore invalidates "report".
            string oldTemplateId = Path.GetFileNameWithoutExtension(e.OldFullPath);
            string newTemplateId = Path.GetFileNameWithoutExtension(e.FullPath);

            // Rename events are not debounced, so every rename is logged.
            Log.Debug("[Email] 检测到模板文件重命名: OldId={OldId}, NewId={NewId}", oldTemplateId, newTemplateId);

            lock (_cacheLock)
            {
                _ = _cache.Remove(oldTemplateId);
                _ = _cache.Remove(newTemplateId);
                _cacheVersion++;
            }
        }
        catch (Exception ex)
        {
            Log.Error("[Email] 处理模板文件重命名失败: {Error}", ex.Message);
        }
    }

    /// <inheritdoc/>
    public async Task<EmailTemplate?> GetTemplateAsync(string templateId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(templateId))
        {
            return null;
        }

        // 先检查缓存
        long version;
        // The lookup and the version snapshot happen under one lock. Loading runs outside the lock
        // because C# does not allow await inside a lock block.
        lock (_cacheLock)
        {
            if (_cache.TryGetValue(templateId, out EmailTemplate? cached))
            {
                return cached;
            }

            version = _cacheVersion;
        }

        // 从文件加载
        EmailTemplate? template = await LoadTemplateFromFileAsync(templateId, cancellationToken);

        // 缓存模板
        if (template != null)
        {
            // Two callers that miss at the same time both load the file. The later one overwrites
            // the first entry, and both get a usable template.
            lock (_cacheLock)
            {
                // A file event during the load may have made it stale; it is then not cached.
                if (version == _cacheVersion)
                {
                    _cache[templateId] = template;
                }
            }
        }

        // A null result, meaning the file is missing or unreadable, is not cached, so the next
        // request checks the disk again.
        return template;
    }

    /// <inheritdoc/>
    public Task<bool> ExistsAsync(string templateId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(templateId))
        {
            return Task.FromResult(false);
        }

        string filePath = GetTemplateFilePath(templateId);
        // This checks the disk only. When hot reload is off it can disagree with a template
        // GetTemplateAsync still serves from the cache.
        return Task.FromResult(File.Exists(filePath));
    }

    /// <summary>
    /// 刷新模板缓存
    /// </summary>
    public void RefreshCache()
    {
        lock (_cacheLock)
        {
            // Every template is dropped, so each ID is reloaded from disk on its next request.
            _cache.Clear();
        }

        Log.Debug("[Email] 模板缓存已刷新");
    }

    /// <summary>
    /// 获取模板文件路径
    /// </summary>
    private string GetTemplateFilePath(string templateId)
    {
        // The ID is used as given, so it must be a plain file name without an extension.
        return Path.Combine(_templateDirectory, $"{templateId}.json");
    }

    /// <summary>
    /// 从文件加载模板
    /// </summary>
    private async Task<EmailTemplate?> LoadTemplateFromFileAsync(string templateId, CancellationToken cancellationToken)
    {
        string filePath = GetTemplateFilePath(templateId);

        // The file can still vanish between this check and the open below. FileNotFoundException
        // derives from IOException, so that case goes through the retry path.
        if (!File.Exists(filePath))
        {
            Log.Debug("[Email] 模板文件不存在: {FilePath}", filePath);
            return null;
        }

        // 重试机制：文件可能正在被写入
        int retry = 0;
        // Trace: the first IOException sets retry to 1 and waits 100 ms. The second sets retry to
        // 2 and waits again. The third does not match the "retry < 2" filter and falls to the
        // general IOException handler. That makes at most three attempts.
        while (retry < 3)
        {
            try
            {
                // FileShare.Read lets other readers in but not a writer that still has the file
                // open; that case raises IOException and is retried.
                await using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using StreamReader reader = new(fs);
                string content = await reader.ReadToEndAsync(cancellationToken);
                // 使用 PropertyNameCaseInsensitive 确保向后兼容
                EmailTemplate? template = JsonSerializer.Deserialize<EmailTemplate>(content, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                // 如果 JSON 中没有 Id，使用文件名作为 ID
                if (template != null && string.IsNullOrEmpty(template.Id))
                {
                    // Files without an ID in their JSON take their file name as the ID. A JSON
                    // literal null gives a null template, which is returned and not cached.
                    template.Id = templateId;
                }

                Log.Debug("[Email] 模板已加载: {TemplateId}", templateId);
                return template;
            }
            catch (IOException ex) when (retry < 2)
            {
                // A cancellation during this delay leaves the catch block and reaches the caller;
                // it is not handled by the catch clauses below.
                retry++;
                Log.Debug("[Email] 模板文件读取重试 {Retry}/{Max}: {TemplateId}, Error={Error}",
                    retry, 3, templateId, ex.Message);
                await Task.Delay(100, cancellationToken);
            }
            catch (JsonException ex)
            {
                // Parse errors are not retried, so a file that opens but holds half-written JSON
                // ends here on the first attempt.
                string errorMsg = $"模板 JSON 解析失败: {filePath}, 错误: {ex.Message}";
                Log.Error("[Email] {Error}", errorMsg);
                if (_options.ThrowOnLoadError)
                {
                    Throw.Biz(EmailErrorCode.TemplateParseError, $"模板解析错误: {templateId}");
                }

                return null;
            }
            catch (IOException ex)
            {
                string errorMsg = $"模板文件读取失败: {filePath}, 错误: {ex.Message}";
                Log.Error("[Email] {Error}", errorMsg);
                if (_options.ThrowOnLoadError)
                {
                    // A bare throw rethrows the original IOException with its stack trace.
                    throw;
                }

                return null;
            }
            catch (Exception ex)
            {
                // This catch also receives an OperationCanceledException from ReadToEndAsync. It
                // is logged, and rethrown only when ThrowOnLoadError is set.
                Log.Error("[Email] 加载模板失败: {TemplateId}, Error={Error}", templateId, ex.Message);
                if (_options.ThrowOnLoadError)
                {
                    throw;
                }

                return null;
            }
        }

        return null;
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // A second Dispose call returns here and does nothing further.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        if (_watcher != null)
        {
            // Events are turned off before the handlers are detached and the watcher is released.
            _watcher.EnableRaisingEvents = false;
            _watcher.Changed -= OnFileChanged;
            _watcher.Created -= OnFileChanged;
            _watcher.Deleted -= OnFileDeleted;
            _watcher.Renamed -= OnFileRenamed;
            _watcher.Dispose();
        }

        // The cache is left in place, and GetTemplateAsync does not check _disposed. After
        // disposal, templates are still served from the cache and from disk, but file changes no
        // longer evict them.
        Log.Debug("[Email] FileEmailTemplateProvider 已释放");
    }
}
