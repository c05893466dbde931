/*
 * Stand-in for the two Win32 profile calls that IniFile imports from kernel32, for builds
 * off Windows: GetPrivateProfileString and WritePrivateProfileString on a plain INI file.
 * Section and key names match without regard to case; spaces around names and values are
 * trimmed. The path is read as Windows reads it, with '\' taken as '/'.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path);
    for (char *c = p; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    return p;
}

static char *load(const char *path)
{
    char *p = unix_path(path);
    FILE *f = fopen(p, "rb");
    free(p);
    if (!f)
    {
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(n + 1);
    text[fread(text, 1, n, f)] = '\0';
    fclose(f);
    return text;
}

/* Trims [*start, *end) in place of its surrounding white space. */
static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start))
    {
        (*start)++;
    }
    while (*end > *start && isspace((unsigned char)(*end)[-1]))
    {
        (*end)--;
    }
}

static int same(const char *name, const char *start, const char *end)
{
    return strlen(name) == (size_t)(end - start) && strncasecmp(name, start, end - start) == 0;
}

/*
 * One line of an INI text: whether it is a section header, whether it lies in the wanted
 * section, and, for a line of that section that holds the wanted key, its trimmed value.
 */
typedef struct
{
    const char *line, *next, *value, *value_end;
    int blank, header, in_section, is_key;
} line_info;

static void read_line(const char *section, const char *key, line_info *li)
{
    const char *newline = strchr(li->line, '\n');
    li->next = newline ? newline + 1 : li->line + strlen(li->line);
    const char *start = li->line, *end = newline ? newline : li->next;
    trim(&start, &end);
    li->blank = start == end;
    li->header = start < end && *start == '[';
    li->is_key = 0;
    if (li->header)
    {
        const char *close = memchr(start, ']', end - start);
        const char *name = start + 1, *name_end = close ? close : end;
        trim(&name, &name_end);
        li->in_section = same(section, name, name_end);
        return;
    }
    const char *eq = memchr(start, '=', end - start);
    if (li->in_section && eq)
    {
        const char *name_end = eq;
        trim(&start, &name_end);
        li->value = eq + 1;
        li->value_end = end;
        trim(&li->value, &li->value_end);
        li->is_key = same(key, start, name_end);
    }
}

/*
 * Walks the text to the wanted key's line, or to its end. *section_end gets the end of the
 * section's last line that is not blank, or stays NULL where the section is missing.
 */
static line_info find(const char *text, const char *section, const char *key, const char **section_end)
{
    line_info li = { .line = text };
    *section_end = NULL;
    for (; *li.line; li.line = li.next)
    {
        read_line(section, key, &li);
        if (li.is_key)
        {
            break;
        }
        if (li.in_section && !li.blank)
        {
            *section_end = li.next;
        }
    }
    return li;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *text = load(path);
    const char *value = def ? def : "", *value_end = value + strlen(value), *section_end;
    line_info li = find(text ? text : "", section, key, &section_end);
    if (li.is_key)
    {
        value = li.value;
        value_end = li.value_end;
    }
    int n = 0;
    if (size > 0)
    {
        n = value_end - value < size - 1 ? value_end - value : size - 1;
        memcpy(buffer, value, n);
        buffer[n] = '\0';
    }
    free(text);
    return n;
}

/* Replaces the key's line, or puts it after the last line of its section, or adds both. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = load(path);
    const char *all = text ? text : "", *section_end;
    line_info li = find(all, section, key, &section_end);
    const char *cut = li.is_key ? li.line : section_end ? section_end : li.line;
    const char *resume = li.is_key ? li.next : cut;
    char *p = unix_path(path);
    FILE *f = fopen(p, "wb");
    free(p);
    if (f)
    {
        fwrite(all, 1, cut - all, f);
        if (cut > all && cut[-1] != '\n')
        {
            fputc('\n', f);
        }
        if (!li.is_key && !section_end)
        {
            fprintf(f, "[%s]\n", section);
        }
        fprintf(f, "%s=%s\n", key, value);
        fputs(resume, f);
        fclose(f);
    }
    free(text);
    return f != NULL;
}
