#!/usr/bin/env bash
# Сборка, запуск серверной части, тесты (xunit под Mono, формы под Xvfb), остановка запущенного.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
dotnet build -nologo -v q SmartBudget.sln
trap 'scripts/server.sh stop' EXIT
scripts/server.sh start
# исполнитель тестов — из каталога сборки тестов: программа ищет плагины (SmartBudget.exe) в каталоге запуска
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/* tests/SmartBudget.Tests/bin/
runner=tests/SmartBudget.Tests/bin/xunit.console.exe
# клиент работает в русской культуре, как у пользователей
export SMARTBUDGET_HOME=$(mktemp -d) MONO_IOMAP=all LANG=ru_RU.UTF-8
# диалоги файлов Mono открываются в ~/Desktop и без него показывают модальную ошибку
mkdir -p "$HOME/Desktop"
xvfb-run -a mono "$runner" tests/SmartBudget.Tests/bin/SmartBudget.Tests.dll -noshadow -parallel none "$@"
