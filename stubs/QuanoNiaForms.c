/*
 * Stand-in for the agent program QuanoNiaForms.exe, a Windows host program that these machines
 * lack and that is not rebuilt here. It only lets ConnectionManager's own code run:
 * ConnectToService starts it and IsServiceRunning finds it by its process name. It serves none of
 * the agent's named pipes and shows no window.
 *
 * It is native because under Mono a process is named after its executable file (a managed
 * program run by mono is named after mono). It runs until the program that started it has
 * ended, so that no run leaves it behind.
 *
 * Build: cc -o stubs/QuanoNiaForms.exe stubs/QuanoNiaForms.c
 */
#include <unistd.h>

int main(void)
{
    pid_t starter = getppid();
    while (getppid() == starter)
        sleep(1);
    return 0;
}
