#!/usr/bin/env bash
# Stand-in for the Arturia software, which on Windows keeps the folder ProgramData\Arturia: its preset
# files under Presets, and their database, Presets/db.db3, that it writes. This makes a small such
# folder to try and test the program on: bash stubs/make-arturia-folder.sh <folder>
# Presets is removed and made anew each time. Needs Debian's sqlite3 command.
set -eu
mkdir -p "$1"
root=$(cd "$1" && pwd)
presets="$root/Presets"
rm -rf "$presets"
mkdir -p "$presets"
rows=$(mktemp)
trap 'rm -f "$rows"' EXIT
n=0

# preset <file under Presets> [<Name> <Instrument> <Favourite> [<HideInBrowser>]]
# Writes the file, and its database row (with the full path) when a Name is given.
preset()
{
    mkdir -p "$(dirname "$presets/$1")"
    echo "${2:-no row}" > "$presets/$1"
    if [ $# -gt 1 ]; then
        n=$((n + 1))
        printf 'K%s\t%s\t%s\t%s\t%s\t%s\n' "$n" "$2" "$presets/$1" "$4" "${5:-0}" "$3" >> "$rows"
    fi
}

# Factory banks, one nested a level deeper, with favourites and not, and a file with no row
preset "SynthOne/Factory/Bass/Deep Bass.prst" "Deep Bass" SynthOne 0
preset "SynthOne/Factory/Bass/Sub Bass.prst" "Sub Bass" SynthOne 1
preset "SynthOne/Factory/Keys/Soft/Warm Keys.prst" "Warm Keys" SynthOne 0
preset "SynthOne/Factory/Keys/Stray.prst"
preset "SynthTwo/Factory/Leads/Bright Lead.prst" "Bright Lead" SynthTwo 1
preset "SynthTwo/Factory/Leads/Pads/Glass Pad.prst" "Glass Pad" SynthTwo 0
# Tutorials, which the scans only count
preset "SynthOne/Tutorials/Lesson.prst" "Lesson" SynthOne 0
# User banks: a repeat of Deep Bass (a duplicate); Warm Keys' file name under another Name and
# Bright Lead's Name and file name under another Instrument (neither a duplicate)
preset "SynthOne/User/My Bank/Deep Bass.prst" "Deep Bass" SynthOne 0
preset "SynthOne/User/My Bank/Warm Keys.prst" "My Keys" SynthOne 0
preset "SynthOne/User/My Bank/Bright Lead.prst" "Bright Lead" SynthOne 0
preset "SynthTwo/User/Mine/Night Pad.prst" "Night Pad" SynthTwo 0
# A working copy the tool must never report
preset "tmp/Deep Bass.prst" "Deep Bass" SynthOne 0 1

sqlite3 "$presets/db.db3" <<SQL
CREATE TABLE Presets(KeyId TEXT, Name TEXT, FilePath TEXT, Favourite INTEGER, HideInBrowser INTEGER, Instrument TEXT);
.mode tabs
.import $rows Presets
SQL
