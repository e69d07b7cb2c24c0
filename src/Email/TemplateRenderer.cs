/*
 * Fills {path} and {path:format} placeholders in a template from a dictionary or from an object's
 * public properties. Object data is first flattened into a dictionary of its top-level readable
 * properties. Each placeholder path is split on dots and walked through dictionary keys and object
 * properties, with nested property reads going through a per-type accessor cache when that is
 * enabled. A missing or null value is replaced as TemplateRenderOptions directs, and formattable
 * values apply the format after the colon using the current culture.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SyleZo.Core.Email;

/// <summary>
/// 模板渲染选项
/// </summary>
public class TemplateRenderOptions
{
    /// <summary>
    /// Null 值处理方式
    /// </summary>
    public NullValueHandling NullValueHandling { get; set; }

    /// <summary>
    /// Null 值占位符（仅在 Default 模式下使用）
    /// </summary>
    public string NullValueText { get; set; } = "[null]";

    /// <summary>
    /// 是否启用属性访问器缓存（提升大批量渲染性能）
    /// </summary>
    public bool EnablePropertyCache { get; set; } = true;
}

/// <summary>
/// 属性访问器缓存项
/// </summary>
internal class PropertyAccessor
{
    /// <summary>
    /// 属性类型
    /// </summary>
    public Type PropertyType { get; set; } = default!;

    /// <summary>
    /// 编译的属性获取函数
    /// </summary>
    public Func<object, object?> Getter { get; set; } = default!;
}

/// <summary>
/// 邮件模板渲染器
/// </summary>
public static class TemplateRenderer
{
    /// <summary>
    /// 占位符正则: {path} 或 {path:format}
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(
        @"\{(?<path>[^}:]+)(?::(?<format>[^}]+))?\}",
        RegexOptions.Compiled,
        TimeSpan.FromSeconds(1));

    /// <summary>
    /// 属性访问器缓存（线程安全）
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyAccessor>> _propertyCache = new();

    /// <summary>
    /// 默认渲染选项
    /// </summary>
    private static readonly TemplateRenderOptions _defaultOptions = new();

    /// <summary>
    /// 渲染模板中的占位符
    /// 占位符格式: {key}
    /// </summary>
    public static string Render(string template, Dictionary<string, object?> variables)
    {
        return Render(template, variables, _defaultOptions);
    }

    /// <summary>
    /// 渲染模板中的占位符（带选项）
    /// </summary>
    public static string Render(string template, Dictionary<string, object?> variables, TemplateRenderOptions? options)
    {
        if (string.IsNullOrEmpty(template))
        {
            // A null template returns an empty string; an empty one is returned as is.
            return template ?? string.Empty;
        }

        // With no variables the template is returned untouched, so placeholders remain even when
        // null handling would remove them.
        if (variables == null || variables.Count == 0)
        {
            return template;
        }

        // A null options argument uses the shared defaults, in which the cache is on and the null
        // text is "[null]".
        options ??= _defaultOptions;

        // For "{Order.Total:F2}" the path group is "Order.Total" and the format is "F2"; a path
        // cannot contain ':' or '}', so "{}" is not a placeholder. The pattern's one-second match
        // timeout throws RegexMatchTimeoutException out of Render.
        return PlaceholderPattern.Replace(template, match =>
        {
            var path = match.Groups["path"].Value;
            var format = match.Groups["format"].Value;
            var originalPlaceholder = match.Value;

            var value = ResolveValue(variables, path, options);

            if (value == null)
            {
                return HandleNullValue(originalPlaceholder, options);
            }

            // A format is ignored for values that are not IFormattable; a decimal 3.5 with "F2"
            // renders as "3.50", using the current culture's decimal separator.
            if (!string.IsNullOrEmpty(format) && value is IFormattable formattable)
            {
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            }

            return value.ToString() ?? string.Empty;
        });
    }

    /// <summary>
    /// 渲染模板（对象）
    /// </summary>
    public static string Render(string template, object? data)
    {
        if (data == null)
        {
            return template ?? string.Empty;
        }

        if (data is Dictionary<string, object?> dict)
        {
            // Dictionaries are used directly; any other object is flattened into a new dictionary
            // on each call.
            return Render(template, dict);
        }

        // Top-level properties are read here by reflection without the accessor cache, so
        // EnablePropertyCache affects only the path segments after the first.
        var variables = ObjectToDictionary(data);
        return Render(template, variables);
    }

    /// <summary>
    /// 渲染模板（对象带选项）
    /// </summary>
    public static string Render(string template, object? data, TemplateRenderOptions? options)
    {
        if (data == null)
        {
            return template ?? string.Empty;
        }

        if (data is Dictionary<string, object?> dict)
        {
            return Render(template, dict, options);
        }

        var variables = ObjectToDictionary(data);
        return Render(template, variables, options);
    }

    /// <summary>
    /// 清空属性访问器缓存
    /// </summary>
    public static void ClearCache()
    {
        // Only the cached accessors are dropped; the next nested read of each type rebuilds them.
        _propertyCache.Clear();
    }

    /// <summary>
    /// 按选项处理 null 值
    /// </summary>
    private static string HandleNullValue(string originalPlaceholder, TemplateRenderOptions options)
    {
        // Preserve leaves the placeholder text, Default inserts NullValueText, and any other
        // setting removes the placeholder.
        return options.NullValueHandling switch
        {
            NullValueHandling.Preserve => originalPlaceholder,
            NullValueHandling.Default => options.NullValueText,
            _ => string.Empty
        };
    }

    /// <summary>
    /// 按点分路径解析变量值（支持嵌套属性）
    /// </summary>
    private static object? ResolveValue(Dictionary<string, object?> variables, string path, TemplateRenderOptions options)
    {
        // For "User.Name" the first segment is looked up as a key of variables and the second is
        // read from the resulting object; a missing key, a missing property or a null anywhere on
        // the path all give null.
        var segments = path.Split('.');
        object? current = variables;

        foreach (var segment in segments)
        {
            if (current == null)
            {
                return null;
            }

            current = GetPropertyValue(current, segment, options);
            if (current == null)
            {
                return null;
            }
        }

        return current;
    }

    /// <summary>
    /// 获取字典键值或对象属性值
    /// </summary>
    private static object? GetPropertyValue(object? obj, string propertyName, TemplateRenderOptions options)
    {
        if (obj == null)
        {
            return null;
        }

        // Only IDictionary<string, object?> is searched by key, using the dictionary's own
        // comparer; other dictionary types are read through their properties like any other
        // object.
        if (obj is IDictionary<string, object?> dictionary)
        {
            return dictionary.TryGetValue(propertyName, out var value) ? value : null;
        }

        if (options.EnablePropertyCache)
        {
            return GetPropertyValueWithCache(obj, propertyName);
        }

        return GetPropertyValueDirect(obj, propertyName);
    }

    /// <summary>
    /// 通过缓存的访问器获取属性值
    /// </summary>
    private static object? GetPropertyValueWithCache(object obj, string propertyName)
    {
        // Accessors are built once per runtime type and kept until ClearCache; on concurrent first
        // use the factory may run more than once, but only one result is stored.
        var accessors = _propertyCache.GetOrAdd(obj.GetType(), t => CreatePropertyAccessors(t));

        // Property names must match exactly; an unknown name yields null, the same as a null
        // value.
        if (accessors.TryGetValue(propertyName, out var accessor))
        {
            return accessor.Getter(obj);
        }

        return null;
    }

    /// <summary>
    /// 直接通过反射获取属性值
    /// </summary>
    private static object? GetPropertyValueDirect(object obj, string propertyName)
    {
        // GetProperty matches the exact public property name and reflects on every call; indexers
        // are rejected because they need arguments.
        var property = obj.GetType().GetProperty(propertyName);
        if (property != null && property.GetIndexParameters().Length == 0)
        {
            return property.GetValue(obj);
        }

        return null;
    }

    /// <summary>
    /// 为类型的可读属性创建访问器
    /// </summary>
    private static Dictionary<string, PropertyAccessor> CreatePropertyAccessors(Type type)
    {
        var accessors = new Dictionary<string, PropertyAccessor>();

        // Indexers are skipped, because they cannot be read without arguments.
        foreach (var property in type.GetProperties())
        {
            if (!property.CanRead || property.GetIndexParameters().Length > 0)
            {
                continue;
            }

            // Each getter captures its PropertyInfo; exceptions from the property or from an
            // unsuitable target become null, which the renderer then treats as a null value.
            accessors[property.Name] = new PropertyAccessor
            {
                PropertyType = property.PropertyType,
                Getter = obj =>
                {
                    try
                    {
                        return property.GetValue(obj);
                    }
                    catch (TargetInvocationException)
                    {
                        return null;
                    }
                    catch (InvalidOperationException)
                    {
                        return null;
                    }
                }
            };
        }

        return accessors;
    }

    /// <summary>
    /// 将对象的可读属性转换为字典
    /// </summary>
    private static Dictionary<string, object?> ObjectToDictionary(object obj)
    {
        var result = new Dictionary<string, object?>();

        // Every readable public non-indexer property is read up front, even ones the template
        // never uses.
        foreach (var property in obj.GetType().GetProperties())
        {
            if (property.CanRead && property.GetIndexParameters().Length == 0)
            {
                result[property.Name] = property.GetValue(obj);
            }
        }

        return result;
    }
}
